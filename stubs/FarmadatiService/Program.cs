// Stand-in for the pharmaceutical data web service, which these machines can't reach. It is not
// part of farma2sql: it answers the SOAP 1.1 contract of src/farmadatiM2/Reference.cs on loopback,
// computing every answer from a folder of plain files that is read again on each request.
// Usage: dotnet FarmadatiService.dll {data folder} [{url prefix, default http://127.0.0.1:8733/}]
//
// The data folder (README.md has an example, sample/ a whole one):
//   logins.txt               user TAB password TAB data set keys, comma separated
//   {Key}/dataset.txt        Description=, UrlNews=, SchemaCode=, DataAgg= (the update date)
//   {Key}/fields.txt         Key TAB Description TAB Type TAB Length TAB IdNum (1 = primary key)
//   {Key}/records.txt        a header of field keys, then one record a line, TAB separated
//   {Key}/changes.txt        a header DATA_VAR TAB TIPO_VAR TAB field keys, then one change a line
// An empty value is left out of the record's XML. The full data set is the records with every
// change applied in order (I inserts, V replaces, A deletes the record with the same key).
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace FarmadatiServiceStandIn;

static class Program
{
    const int PageSize = 5;
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Svc = "https://webservices.farmadati.it";
    static readonly XNamespace DataNs = "http://schemas.datacontract.org/2004/07/FDIWebServices";
    static string folder;

    static void Main(string[] args)
    {
        folder = args[0];
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 1 ? args[1] : "http://127.0.0.1:8733/");
        listener.Start();
        Console.WriteLine("Data web service stand-in listening on " + listener.Prefixes.First());
        while (true)
        {
            var context = listener.GetContext();
            byte[] reply;
            try
            {
                var call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                var result = Answer(call.Name.LocalName, call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
                reply = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body", new XElement(Svc + (call.Name.LocalName + "Response"),
                        new XElement(Svc + (call.Name.LocalName + "Result"), new XAttribute(XNamespace.Xmlns + "a", DataNs), result))))).ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                reply = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault",
                    new XElement("faultcode", "s:Server"), new XElement("faultstring", e.Message)))).ToString());
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
        }
    }

    /// <summary>The result's members, in the data contracts' alphabetical order.</summary>
    static IEnumerable<XElement> Answer(string operation, Dictionary<string, string> p)
    {
        var login = File.ReadAllLines(Path.Combine(folder, "logins.txt")).Select(l => l.Split('\t'))
                        .FirstOrDefault(l => l.Length >= 2 && l[0] == p["Username"]);
        if (login == null || login[1] != p["Password"])
            return Refusal("Utente o password non validi");
        string[] keys = login.Length > 2 ? login[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : [];
        if (operation == "GetEnabledDataSet")
            return [Dc("CodEsito", "OK"), new XElement(DataNs + "SetDatiAbilitati", keys.Select(DataSet).Select(d => new XElement(DataNs + "SetDati",
                Dc("Description", d["Description"]), Dc("Key", d["Key"]), Dc("SchemaCode", d["SchemaCode"]), Dc("UrlNews", d.GetValueOrDefault("UrlNews")))))];
        if (!keys.Contains(p["CodiceSetDati"]))
            return Refusal("Set di dati " + p["CodiceSetDati"] + " non abilitato");
        string key = p["CodiceSetDati"];
        var dataSet = DataSet(key);
        var fields = Table(key, "fields.txt").ToList();
        if (operation == "GetSchemaDataSet")
            return [Dc("CodEsito", "OK"), new XElement(DataNs + "Fields", fields.Select(f => new XElement(DataNs + "Field",
                Dc("Description", f[1]), Dc("IdNum", f[4]), Dc("Key", f[0]), Dc("Length", f[3]), Dc("Type", f[2]))))];
        bool changes = operation == "GetDataSetChanges";
        List<List<(string, string)>> records;
        if (changes)
        {
            var after = DateTime.ParseExact(p["DataIstanza"] == "" ? "01/01/0001 00:00" : p["DataIstanza"], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
            records = Records(key, "changes.txt").Where(c => DateTime.Parse(c[0].Item2, CultureInfo.InvariantCulture) > after).ToList();
        }
        else
            records = Current(key, fields.First(f => f[4] == "1")[0]);
        int page = int.Parse(p["PageN"]), pageSize = changes ? int.Parse(p["PagingN"]) : PageSize;
        var pageRecords = records.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        string output = p["Modalita"] switch
        {
            "COUNT" => records.Count.ToString(),
            "DATA_AGG" => dataSet["DataAgg"],
            "GETRECORDS" => pageRecords.Count == 0 ? "EMPTY" : pageRecords.Count.ToString(),
            _ => null
        };
        if (output == null)
            return Refusal("Modalita " + p["Modalita"] + " sconosciuta");
        var result = new List<XElement>();
        if (p["Modalita"] == "GETRECORDS" && pageRecords.Count > 0)
            result.Add(Dc("ByteListFile", Convert.ToBase64String(Zip(key + (changes ? "_VAR_" : "_") + page + ".xml",
                new XElement(changes ? "DATASETVARIAZIONI" : "ALLRECORDSDATASET", pageRecords.Select(r => new XElement("RECORD",
                    r.Where(v => v.Item2 != "").Select(v => new XElement(v.Item1, v.Item2)))))))));
        result.Add(Dc("CodEsito", "OK"));
        if (changes)
            result.Add(Dc("NumRecords", pageRecords.Count.ToString()));
        result.Add(Dc("OutputValue", output));
        return result;
    }

    static XElement Dc(string name, string value) => value == null ? null : new XElement(DataNs + name, value);

    static IEnumerable<XElement> Refusal(string why) => [Dc("CodEsito", "KO"), Dc("DescEsito", why)];

    static Dictionary<string, string> DataSet(string key)
    {
        var d = File.ReadAllLines(Path.Combine(folder, key, "dataset.txt")).Where(l => l.Contains('='))
                    .ToDictionary(l => l[..l.IndexOf('=')].Trim(), l => l[(l.IndexOf('=') + 1)..].Trim());
        d["Key"] = key;
        return d;
    }

    static IEnumerable<string[]> Table(string key, string file)
    {
        string path = Path.Combine(folder, key, file);
        return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split('\t')) : [];
    }

    /// <summary>The lines after the header, each as (field key, value) pairs in the header's order.</summary>
    static IEnumerable<List<(string, string)>> Records(string key, string file)
    {
        var lines = Table(key, file).ToList();
        return lines.Skip(1).Select(l => lines[0].Select((name, i) => (name, i < l.Length ? l[i] : "")).ToList());
    }

    /// <summary>The data set as it stands now: the records, then every change applied in order.</summary>
    static List<List<(string, string)>> Current(string key, string primaryKey)
    {
        var current = Records(key, "records.txt").ToList();
        string Id(List<(string, string)> r) => r.FirstOrDefault(v => v.Item1 == primaryKey).Item2;
        foreach (var change in Records(key, "changes.txt"))
        {
            var record = change.Skip(2).ToList();
            int at = current.FindIndex(r => Id(r) == Id(record));
            if (change[1].Item2 != "I" && at >= 0)
                current.RemoveAt(at);
            if (change[1].Item2 == "I" || change[1].Item2 == "V")
                current.Insert(at >= 0 ? at : current.Count, record);
        }
        return current;
    }

    static byte[] Zip(string name, XElement xml)
    {
        var bytes = new MemoryStream();
        using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
        using (var entry = zip.CreateEntry(name).Open())
            new XDocument(xml).Save(entry);
        return bytes.ToArray();
    }
}
