// Stand-in for Microsoft SQL Server, which these machines can't have. It is not part of farma2sql:
// it lets the program's own SqlClient code run unchanged. It speaks the small part of TDS 7.4 that
// System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches, RPC sp_executesql)
// on 127.0.0.1, turns the T-SQL that farma2sql sends into SQLite's dialect and runs it through
// Microsoft.Data.Sqlite in a database file, so the data stays between runs.
// Usage: dotnet SqlServer.dll {database file} [{port, default 1433}]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static SqliteConnection db;

    static void Main(string[] args)
    {
        db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = args[0] }.ToString());
        db.Open();
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs one batch; a SqliteException or any failure is answered as a SQL error.</summary>
    public static void Execute(string sql, List<(string Name, object Value)> parameters, TokenWriter w, bool rpc)
    {
        byte done = rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE;
        lock (db)
        {
            try
            {
                long affected;
                // SQLite stops at a NUL and would prepare the rest of the text forever.
                if (sql.Contains('\0'))
                    throw new InvalidOperationException("Incorrect syntax near a NUL character");
                if (sql.Contains("OPENROWSET(BULK", StringComparison.OrdinalIgnoreCase))
                    affected = BulkInsert(sql);
                else
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = Translate(sql);
                    foreach (var (name, value) in parameters)
                        cmd.Parameters.AddWithValue(name, value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : value ?? DBNull.Value);
                    using var reader = cmd.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount > 0)
                            w.ResultSet(reader, done);
                    } while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
                if (rpc)
                {
                    if (affected >= 0)
                        w.Done(TokenWriter.DONEINPROC, TokenWriter.MORE | TokenWriter.COUNT, affected);
                    w.ReturnStatus(0);
                    w.Done(TokenWriter.DONEPROC, 0, 0);
                }
                else
                    w.Done(TokenWriter.DONE, affected >= 0 ? TokenWriter.COUNT : (ushort)0, Math.Max(affected, 0));
            }
            catch (Exception e)
            {
                w.Error(e is SqliteException se ? se.SqliteErrorCode : 50000, e.Message);
                w.Done(rpc ? TokenWriter.DONEPROC : TokenWriter.DONE, TokenWriter.ERROR, 0);
            }
        }
    }

    /// <summary>The T-SQL forms farma2sql uses, in SQLite's words.</summary>
    public static string Translate(string sql)
    {
        const string exists = @"EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+INFORMATION_SCHEMA\.TABLES\s+WHERE\s+TABLE_NAME\s*=\s*[^)]*\)\s*";
        sql = Regex.Replace(sql, @"IF\s+NOT\s+" + exists + @"CREATE\s+TABLE", "CREATE TABLE IF NOT EXISTS", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"IF\s+" + exists + @"DROP\s+TABLE", "DROP TABLE IF EXISTS", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"(\[dbo\]|dbo)\.", "", RegexOptions.IgnoreCase);
        // SQL Server's case-insensitive collations (…_CI_…) compare as SQLite's NOCASE.
        return Regex.Replace(sql, @"COLLATE\s+(\w+)", m => m.Groups[1].Value.Contains("_CI", StringComparison.OrdinalIgnoreCase) ? "COLLATE NOCASE" : "", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The OPENROWSET(BULK) + OPENXML batch: reads the XML file, and inserts one row per node of the
    /// row pattern, each column from the element that the WITH clause names (NULL when missing).
    /// </summary>
    static long BulkInsert(string sql)
    {
        const RegexOptions o = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        string file = Regex.Match(sql, @"OPENROWSET\s*\(\s*BULK\s+'((?:[^']|'')*)'", o).Groups[1].Value.Replace("''", "'");
        var insert = Regex.Match(sql, @"INSERT\s+INTO\s+(?:\[dbo\]\.)?\[([^\]]+)\]\s*\(([^)]*)\)\s*SELECT(.*?)FROM\s+OPENXML\s*\(\s*@\w+\s*,\s*N?'([^']*)'\s*\)\s*WITH\s*\((.*?)\)\s*EXEC", o);
        if (!insert.Success)
            throw new InvalidOperationException("Bulk statement not understood");
        string[] Names(string list) => Regex.Matches(list, @"\[([^\]]+)\]").Select(m => m.Groups[1].Value).ToArray();
        string[] targets = Names(insert.Groups[2].Value), sources = Names(insert.Groups[3].Value);
        var paths = Regex.Matches(insert.Groups[5].Value, @"\[([^\]]+)\][^']*'([^']*)'").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        var doc = XDocument.Load(file);
        using var tx = db.BeginTransaction();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "INSERT INTO [" + insert.Groups[1].Value + "] (" + string.Join(", ", targets.Select(t => "[" + t + "]")) +
                          ") VALUES (" + string.Join(", ", targets.Select((_, i) => "@p" + i)) + ")";
        long count = 0;
        foreach (var row in doc.XPathSelectElements(insert.Groups[4].Value))
        {
            cmd.Parameters.Clear();
            for (int i = 0; i < sources.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, (object)row.XPathSelectElement(paths[sources[i]])?.Value ?? DBNull.Value);
            count += cmd.ExecuteNonQuery();
        }
        tx.Commit();
        return count;
    }
}
