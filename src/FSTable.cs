/*
 * Mirrors data sets published by a web service into SQL Server tables. It keeps one registry row
 * per data set in BDF2_Table, holding the schema code, last update time and record count. Sync
 * drives the work: for each login it lists the enabled data sets, checks each against its registry
 * row, and drops and rebuilds the data table when the schema or bookkeeping no longer fits. It
 * then loads every record page by page, or applies only the changes since the stored time, parsing
 * zipped XML. Records are written row by row with parameterized commands or, for full loads, in
 * bulk through OPENXML over a file. Every command shares the one connection given to the
 * constructor.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using farma2sql.farmadatiM2;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Text;

namespace farma2sql
{
    class FSTable
    {
        /// <summary>
        /// Used by every SqlCommand built here; none of the methods opens it, so it must already be
        /// open before any of them runs.
        /// </summary>
        SqlConnection m_sqlConn;
        /// <summary>
        /// Seconds allowed for ordinary commands; the constructor never lets it fall below 30.
        /// </summary>
        int m_SQLtimeout;
        /// <summary>
        /// Seconds allowed for the OPENXML bulk script in InsertDataSet; never below 300.
        /// </summary>
        int m_bulkSQLtimeout;
        /// <summary>
        /// 1024 × 1024 × 1024 = 1,073,741,824. It is both the split threshold for bulk files and
        /// the size at which SplitXml closes a part.
        /// </summary>
        int m_GB = 1024 * 1024 * 1024;

        public FSTable(SqlConnection connection, int timeout, int bulktimeout)
        {
            m_sqlConn = connection;
            // Values at or below the floor are raised to it: 10 becomes 30, while 45 stays 45. The
            // bulk timeout works the same way with 300.
            m_SQLtimeout = (timeout > 30 ? timeout : 30);
            m_bulkSQLtimeout = (bulktimeout > 300 ? bulktimeout : 300);
        }

        /// <summary>
        /// Creates the registry table read and written by Sync, only when no table of that name
        /// exists. Returns true if the statement ran, and false after logging any error. The Key
        /// column uses the collation from settings, the same one CheckDataSet gives character
        /// primary keys.
        /// </summary>
        public bool CheckTable()
        {
            try
            {
                SqlCommand cmd = new SqlCommand(
                    "IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='BDF2_Table')\r\n" +
                    "CREATE TABLE [dbo].[BDF2_Table] (\r\n" +
                    "\t[Key] VARCHAR(50) COLLATE " + farma2sql.Properties.Settings.Default.PKeyCollation + " NOT NULL PRIMARY KEY,\r\n" +
                    "\t[Description] NTEXT NULL,\r\n" +
                    "\t[UrlNews] NTEXT NULL,\r\n" +
                    "\t[SchemaCode] INT NULL,\r\n" +
                    "\t[farma2sql_DataAggiornamento] DATETIME NULL,\r\n" +
                    "\t[farma2sql_NumeroRecord] INT NULL\r\n" +
                    ")"
                    , m_sqlConn);
                cmd.CommandTimeout = m_SQLtimeout;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// With no key, drops the registry table and, when bAlsoDStables is set, first every
        /// data-set table it lists. The per-set loop must run before the registry is dropped,
        /// because the registry supplies the table names. With a key, removes just that registry
        /// row and optionally its data table, returning false when the key does not match exactly
        /// one row.
        /// </summary>
        public bool DropTable(bool bAlsoDStables, string TableKey = null)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(TableKey))
                {
                    if (bAlsoDStables)
                    {
                        farma.BDF2_TableDataTable tableBDF2 = new farma.BDF2_TableDataTable();
                        farma2sql.farmaTableAdapters.BDF2_TableTableAdapter tableBDF2Adapter = new farma2sql.farmaTableAdapters.BDF2_TableTableAdapter();
                        // Reads every registry row so that each listed data set's table name can
                        // be rebuilt.
                        tableBDF2Adapter.Fill(tableBDF2);
                        foreach (farma.BDF2_TableRow row in tableBDF2.Rows)
                        {
                            // Same naming rule as every helper below: key A1 with description "My
                            // Set" gives BDF2_A1_My_Set.
                            string dsTableName = "BDF2_" + row.Key + "_" + row.Description.Replace(' ', '_');
                            // The existence test takes the name as a parameter, while DROP TABLE
                            // needs it in the statement text, inside brackets.
                            SqlCommand cmd = new SqlCommand(
                                "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName)\r\n" +
                                "DROP TABLE [dbo].[" + dsTableName + "]"
                                , m_sqlConn);
                            cmd.Parameters.AddWithValue("@TableName", dsTableName);
                            cmd.CommandTimeout = m_SQLtimeout;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    SqlCommand cmd2 = new SqlCommand(
                        "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='BDF2_Table')\r\n" +
                        "DROP TABLE [dbo].[BDF2_Table]"
                        , m_sqlConn);
                    cmd2.CommandTimeout = m_SQLtimeout;
                    // The registry table is dropped only after all listed data tables, so their
                    // names were still readable.
                    cmd2.ExecuteNonQuery();
                    return true;

                }
                else
                {
                    farma2sql.farmaTableAdapters.BDF2_TableTableAdapter adapter = new farma2sql.farmaTableAdapters.BDF2_TableTableAdapter();
                    farma.BDF2_TableDataTable table = adapter.GetDataByKey(TableKey);
                    // Zero or several matching rows fall through to the final return false without
                    // touching anything.
                    if(table.Rows.Count == 1)
                    {
                        // The registry row is deleted before the data table is dropped. A failed
                        // drop therefore returns false with the row already gone, and the next
                        // Sync finds no row and recreates that set from scratch.
                        adapter.Delete(table[0].Key);
                        if(bAlsoDStables)
                            if(!DropDataSet(table[0].Key, table[0].Description)) 
                                return false;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns true only after every enabled data set of every login has been handled. Any
        /// non-OK service reply, unexpected XML, failed write or exception ends the whole run with
        /// false. A non-blank SaveXmlPath is a folder where each unzipped XML file is also kept.
        /// BulkXmlCreation switches full loads from row-by-row inserts to the OPENXML path, while
        /// change sets are always applied row by row.
        /// </summary>
        public bool Sync(string SaveXmlPath, bool BulkXmlCreation)
        {
            try
            {
                //
                Program.WriteLog(DateTime.Now.ToString() + " - INIZIO SINCRONIZZAZIONE TABELLE");
                //
                FarmadatiItaliaWebServicesM2Client client = new FarmadatiItaliaWebServicesM2Client();
                farma2sql.farmaTableAdapters.BDF2_TableTableAdapter tableAdapter = new farma2sql.farmaTableAdapters.BDF2_TableTableAdapter();
                farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter loginAdapter = new farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter();
                //
                farma.BDF2_LoginDataTable loginTable = new farma.BDF2_LoginDataTable();
                // Each login row is processed in turn with its own user and password, against the
                // same registry and data tables.
                loginAdapter.Fill(loginTable);
                foreach (farma.BDF2_LoginRow loginRow in loginTable.Rows)
                {
                    GetEnabledDataSet_Output getEnabledDataSetOutput = client.GetEnabledDataSet(loginRow.User, loginRow.Password);
                    // A non-OK reply for one login stops the run, so later logins are not
                    // processed either.
                    if (getEnabledDataSetOutput.CodEsito != "OK")
                    {
                        Program.WriteLog(getEnabledDataSetOutput.CodEsito + ": " + getEnabledDataSetOutput.DescEsito);
                        return false;
                    }
                    foreach (SetDati DS in getEnabledDataSetOutput.SetDatiAbilitati)
                    {
// Target of every restart. Jumping here re-reads the registry row: a row deleted before the jump
// forces the recreate path (drop, recreate, full load), while a row just completed by a full load
// leads into the incremental branch.
sync_start:
                        bool recreate = false;
                        farma.BDF2_TableDataTable tableTable = tableAdapter.GetDataByKey(DS.Key);
                        // Any of these means the stored data can't be trusted for an incremental
                        // update: no row or duplicate rows, a schema code different from the
                        // service's, or a missing date or count. The date and count are still null
                        // when the full load that inserted the row never finished.
                        if ((tableTable.Rows.Count != 1) ||
                            (tableTable[0].SchemaCode != DS.SchemaCode) ||
                            (tableTable[0].Isfarma2sql_DataAggiornamentoNull()) ||
                            (tableTable[0].Isfarma2sql_NumeroRecordNull()))
                        {
                            recreate = true;
                            // Registry row and data table go together, so CheckDataSet below
                            // rebuilds the table from the current schema instead of keeping old
                            // columns.
                            tableAdapter.Delete(DS.Key);
                            if (!DropDataSet(DS.Key, DS.Description))
                                return false;
                        }
                        //
                        GetSchemaDataSet_Output getSchemaDataSetOutput = client.GetSchemaDataSet(loginRow.User, loginRow.Password, DS.Key, false);
                        if (getSchemaDataSetOutput.CodEsito != "OK")
                        {
                            Program.WriteLog(getSchemaDataSetOutput.CodEsito + ": " + getSchemaDataSetOutput.DescEsito);
                            return false;
                        }
                        //
                        bool empty;
                        // Creates the table if missing and reports whether it has rows. A table
                        // that exists but is empty is reloaded in full even when its registry row
                        // looks valid.
                        if (!CheckDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, out empty))
                            return false;
                        // A new registry row starts with null date and count, so until a full load
                        // completes, the next pass treats the set as needing recreation. An
                        // existing row keeps its date and count and only refreshes description,
                        // news URL and schema code.
                        if(recreate)
                            tableAdapter.Insert(DS.Key, DS.Description, DS.UrlNews, DS.SchemaCode, null, null);
                        else
                            tableAdapter.Update(DS.Description, DS.UrlNews, DS.SchemaCode, tableTable[0].farma2sql_DataAggiornamento, tableTable[0].farma2sql_NumeroRecord, DS.Key);
                        //
                        if (recreate || empty)
                        {
                            int count;
                            DateTime dateMod;
                            // COUNT and DATA_AGG are read once before paging and become the
                            // reference values. Unparsable replies fall back to 0 and
                            // DateTime.MinValue.
                            if (!Int32.TryParse(client.GetDataSet(loginRow.User, loginRow.Password, DS.Key, "COUNT", 1).OutputValue, out count))
                                count = 0;
                            if (!DateTime.TryParse(client.GetDataSet(loginRow.User, loginRow.Password, DS.Key, "DATA_AGG", 1).OutputValue, out dateMod))
                                dateMod = DateTime.MinValue;
                            // Pages are numbered from 1 and requested until the service answers
                            // with OutputValue EMPTY.
                            int page = 1;
                            while (true)
                            {
                                GetDataSet_Output getDataSetOutput = client.GetDataSet(loginRow.User, loginRow.Password, DS.Key, "GETRECORDS", page);
                                if (getDataSetOutput.CodEsito != "OK")
                                {
                                    Program.WriteLog(getDataSetOutput.CodEsito + ": " + getDataSetOutput.DescEsito);
                                    return false;
                                }
                                if (getDataSetOutput.OutputValue == "EMPTY")
                                    break;
                                //
                                if (page > 1)
                                {
                                    // From the second page on, the total and update time are asked
                                    // for again. If either moved, the data set changed during
                                    // paging, so the registry row is removed and the jump starts
                                    // over, which also drops the half-filled table.
                                    int countCheck;
                                    DateTime dateModCheck;
                                    if (!Int32.TryParse(client.GetDataSet(loginRow.User, loginRow.Password, DS.Key, "COUNT", 1).OutputValue, out countCheck))
                                        countCheck = 0;
                                    if (countCheck != count)
                                    {
                                        tableAdapter.Delete(DS.Key);
                                        goto sync_start;
                                    }
                                    if (!DateTime.TryParse(client.GetDataSet(loginRow.User, loginRow.Password, DS.Key, "DATA_AGG", 1).OutputValue, out dateModCheck))
                                        dateModCheck = DateTime.MinValue;
                                    if (dateModCheck != dateMod)
                                    {
                                        tableAdapter.Delete(DS.Key);
                                        goto sync_start;
                                    }
                                }

                                // Each page is a zip archive held in memory, and every entry in it
                                // is one XML file, handled in archive order.
                                ZipArchive zip = new ZipArchive(new MemoryStream(getDataSetOutput.ByteListFile));
                                foreach (ZipArchiveEntry eZip in zip.Entries)
                                {
                                    // Without a save folder the entry is only logged; with one, it
                                    // is first extracted there, overwriting any file of the same
                                    // name.
                                    if (String.IsNullOrWhiteSpace(SaveXmlPath))
                                        Program.WriteLog(DateTime.Now.ToString() + " - " + eZip.Name + " (" + eZip.Length.ToString() + " bytes)");
                                    else
                                    {
                                        // The backslash is added once to the parameter itself, so
                                        // later entries and pages reuse the fixed path.
                                        if (!SaveXmlPath.EndsWith("\\"))
                                            SaveXmlPath += "\\";
                                        eZip.ExtractToFile(SaveXmlPath + eZip.Name, true);
                                        Program.WriteLog(DateTime.Now.ToString() + " - " + SaveXmlPath + eZip.Name + " (" + eZip.Length.ToString() + " bytes)");
                                    }

                                    // The bulk path hands the whole entry to SQL Server; the else
                                    // branch streams it and inserts one record at a time.
                                    if (BulkXmlCreation)
                                    {
                                        if (!InsertDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, eZip))
                                            return false;
                                    }
                                    else
                                    {
                                        // Parser state: values is non-null only inside a RECORD,
                                        // elementName only inside one of its child elements, and
                                        // elementValue gathers that child's text, which may arrive
                                        // in several Text nodes. Whitespace nodes have no case in
                                        // the switch and are skipped.
                                        XmlReader xmlReader = XmlReader.Create(eZip.Open());
                                        NameValueCollection values = null;
                                        string elementName = null;
                                        string elementValue = null;
                                        while (xmlReader.Read())
                                        {
                                            switch (xmlReader.NodeType)
                                            {
                                                case XmlNodeType.Element:
                                                    // A RECORD start resets the collection and field
                                                    // state, so nothing from a previous record carries
                                                    // over.
                                                    if (xmlReader.Name == "RECORD")
                                                    {
                                                        values = new NameValueCollection();
                                                        elementName = null;
                                                        elementValue = null;
                                                    }
                                                    else if (values != null)
                                                    {
                                                        // Any element inside a record is taken as a field
                                                        // named by its tag, and its text is gathered from
                                                        // scratch.
                                                        elementName = xmlReader.Name;
                                                        elementValue = null;
                                                    }
                                                    else
                                                    {
                                                        // Outside a record only the ALLRECORDSDATASET root
                                                        // is accepted; any other element stops the sync with
                                                        // false.
                                                        if (xmlReader.Name != "ALLRECORDSDATASET")
                                                        {
                                                            Console.Write("Unexpected element <{0}>", xmlReader.Name);
                                                            return false;
                                                        }
                                                    }
                                                    break;
                                                case XmlNodeType.Text:
                                                    // Text is kept only inside a field; anywhere else it
                                                    // is echoed to the console, as are the node kinds
                                                    // below.
                                                    if ((values != null) && (elementName != null))
                                                        elementValue += xmlReader.Value;
                                                    else
                                                        Console.Write(xmlReader.Value);
                                                    break;
                                                case XmlNodeType.CDATA:
                                                    Console.Write("<![CDATA[{0}]]>", xmlReader.Value);
                                                    break;
                                                case XmlNodeType.ProcessingInstruction:
                                                    Console.Write("<?{0} {1}?>", xmlReader.Name, xmlReader.Value);
                                                    break;
                                                case XmlNodeType.Comment:
                                                    Console.Write("<!--{0}-->", xmlReader.Value);
                                                    break;
                                                case XmlNodeType.DocumentType:
                                                    Console.Write("<!DOCTYPE {0} [{1}]", xmlReader.Name, xmlReader.Value);
                                                    break;
                                                case XmlNodeType.EntityReference:
                                                    Console.Write(xmlReader.Name);
                                                    break;
                                                case XmlNodeType.EndElement:
                                                    // Closing RECORD writes the collected fields as one
                                                    // row. A field element with no text was added with a
                                                    // null value and is inserted as NULL.
                                                    if ((xmlReader.Name == "RECORD") && (values != null))
                                                    {
                                                        if (!InsertDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, values))
                                                            return false;
                                                        values = null;
                                                    }
                                                    else if ((values != null) && (xmlReader.Name == elementName))
                                                    {
                                                        // NameValueCollection joins repeated names, so a
                                                        // field tag repeated in one record would come back
                                                        // as comma-separated values.
                                                        values.Add(elementName, elementValue);
                                                        elementName = null;
                                                        elementValue = null;
                                                    }
                                                    else
                                                    {
                                                        // Any other closing tag is accepted only for the
                                                        // root.
                                                        if(xmlReader.Name != "ALLRECORDSDATASET")
                                                        {
                                                            Console.Write("Unexpected element <{0}>", xmlReader.Name);
                                                            return false;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                // The page counter also feeds the page > 1 check that guards
                                // against changes during paging.
                                page++;
                            }
                            // The load is only recorded when the local row count equals the total
                            // reported at the start. Otherwise the registry row is removed so the
                            // next SYNC reloads, and this one goes on with the next data set.
                            if (CountDataSet(DS.Key, DS.Description) == count)
                            {
                                // Stores the reference date and count read before paging, not
                                // values read afterwards.
                                tableAdapter.Update(DS.Description, DS.UrlNews, DS.SchemaCode, dateMod, count, DS.Key);
                                Program.WriteLog(DateTime.Now.ToString() + " - " + DS.Key + ": " + DS.Description + " creata (record " + count.ToString() + ", agg." + dateMod.ToString() + ")");
                            }
                            else
                            {
                                tableAdapter.Delete(DS.Key);
                                continue;
                            }
                            // After a completed full load the jump re-reads the fresh registry
                            // row. That now leads into the incremental branch, which applies
                            // changes made since the reference time.
                            goto sync_start;
                        }
                        else
                        {
                            // A null date would have forced the full-load branch.
                            DateTime dateLast = tableTable[0].farma2sql_DataAggiornamento;
                            // The stored time is sent as day/month/year hour:minute with the
                            // invariant culture, so seconds are dropped from the change query.
                            string dateLastString = dateLast.ToString("dd/MM/yyyy HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            // Running total taken from the registry; each insert and delete below
                            // adjusts it, and it is compared with the table at the end.
                            int count = tableTable[0].farma2sql_NumeroRecord;
                            //
                            int countDataSetChanges;
                            DateTime dateMod;
                            // The number of changes since the stored time is the reference for the
                            // restart check. The current update time is asked with an empty date
                            // argument.
                            if (!Int32.TryParse(client.GetDataSetChanges(loginRow.User, loginRow.Password, DS.Key, dateLastString, "COUNT", 1, 1).OutputValue, out countDataSetChanges))
                                countDataSetChanges = 0;
                            if (!DateTime.TryParse(client.GetDataSetChanges(loginRow.User, loginRow.Password, DS.Key, "", "DATA_AGG", 1, 1).OutputValue, out dateMod))
                                dateMod = DateTime.MinValue;
                            int page = 1;
                            while (true)
                            {
                                // Change pages are requested 1000 records at a time, from page 1
                                // until EMPTY.
                                GetDataSetChanges_Output getDataSetChangesOutput = client.GetDataSetChanges(loginRow.User, loginRow.Password, DS.Key, dateLastString, "GETRECORDS", page, 1000);
                                if (getDataSetChangesOutput.CodEsito != "OK")
                                {
                                    Program.WriteLog(getDataSetChangesOutput.CodEsito + ": " + getDataSetChangesOutput.DescEsito);
                                    return false;
                                }
                                if (getDataSetChangesOutput.OutputValue == "EMPTY")
                                    break;
                                //
                                if (page > 1)
                                {
                                    int countCheck;
                                    DateTime dateModCheck;
                                    // Same mid-paging check as the full load. Deleting the
                                    // registry row here means the restart does a full reload, not
                                    // another incremental pass.
                                    if (!Int32.TryParse(client.GetDataSetChanges(loginRow.User, loginRow.Password, DS.Key, dateLastString, "COUNT", 1, 1).OutputValue, out countCheck))
                                        countCheck = 0;
                                    if (countCheck != countDataSetChanges)
                                    {
                                        tableAdapter.Delete(DS.Key);
                                        goto sync_start;
                                    }
                                    if (!DateTime.TryParse(client.GetDataSetChanges(loginRow.User, loginRow.Password, DS.Key, "", "DATA_AGG", 1, 1).OutputValue, out dateModCheck))
                                        dateModCheck = DateTime.MinValue;
                                    if (dateModCheck != dateMod)
                                    {
                                        tableAdapter.Delete(DS.Key);
                                        goto sync_start;
                                    }
                                }

                                // Archive handling matches the full load, but change files are
                                // always parsed here and never bulk-loaded.
                                ZipArchive zip = new ZipArchive(new MemoryStream(getDataSetChangesOutput.ByteListFile));
                                foreach (ZipArchiveEntry eZip in zip.Entries)
                                {
                                    if (String.IsNullOrWhiteSpace(SaveXmlPath))
                                        Program.WriteLog(DateTime.Now.ToString() + " - " + eZip.Name + " (" + eZip.Length.ToString() + " bytes)");
                                    else
                                    {
                                        if (!SaveXmlPath.EndsWith("\\"))
                                            SaveXmlPath += "\\";
                                        eZip.ExtractToFile(SaveXmlPath + eZip.Name, true);
                                        Program.WriteLog(DateTime.Now.ToString() + " - " + SaveXmlPath + eZip.Name + " (" + eZip.Length.ToString() + " bytes)");
                                    }

                                    // Same parser state as the full load, plus elementType from
                                    // TIPO_VAR and elementDataVar from DATA_VAR. Both are reset at
                                    // each RECORD, so a record never inherits the previous
                                    // record's change kind.
                                    XmlReader xmlReader = XmlReader.Create(eZip.Open());
                                    NameValueCollection values = null;
                                    string elementName = null;
                                    string elementValue = null;
                                    string elementType = null;
                                    DateTime elementDataVar = DateTime.MinValue;
                                    while (xmlReader.Read())
                                    {
                                        switch (xmlReader.NodeType)
                                        {
                                            case XmlNodeType.Element:
                                                if (xmlReader.Name == "RECORD")
                                                {
                                                    values = new NameValueCollection();
                                                    elementName = null;
                                                    elementValue = null;
                                                    elementDataVar = DateTime.MinValue;
                                                    elementType = null;
                                                }
                                                else if (values != null)
                                                {
                                                    elementName = xmlReader.Name;
                                                    elementValue = null;
                                                }
                                                else
                                                {
                                                    // The root of a change file is DATASETVARIAZIONI
                                                    // instead of ALLRECORDSDATASET.
                                                    if (xmlReader.Name != "DATASETVARIAZIONI")
                                                    {
                                                        Console.Write("Unexpected element <{0}>", xmlReader.Name);
                                                        return false;
                                                    }
                                                }
                                                break;
                                            case XmlNodeType.Text:
                                                if ((values != null) && (elementName != null))
                                                    elementValue += xmlReader.Value;
                                                else
                                                    Console.Write(xmlReader.Value);
                                                break;
                                            case XmlNodeType.CDATA:
                                                Console.Write("<![CDATA[{0}]]>", xmlReader.Value);
                                                break;
                                            case XmlNodeType.ProcessingInstruction:
                                                Console.Write("<?{0} {1}?>", xmlReader.Name, xmlReader.Value);
                                                break;
                                            case XmlNodeType.Comment:
                                                Console.Write("<!--{0}-->", xmlReader.Value);
                                                break;
                                            case XmlNodeType.DocumentType:
                                                Console.Write("<!DOCTYPE {0} [{1}]", xmlReader.Name, xmlReader.Value);
                                                break;
                                            case XmlNodeType.EntityReference:
                                                Console.Write(xmlReader.Name);
                                                break;
                                            case XmlNodeType.EndElement:
                                                if ((xmlReader.Name == "RECORD") && (values != null))
                                                {
                                                    switch (elementType)
                                                    {
                                                        case "I":   // Inserimento record
                                                            if (!InsertDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, values))
                                                                return false;
                                                            count++;
                                                            break;
                                                        case "V":   // Variazione record
                                                            // UpdateDataSet succeeds only when exactly one row
                                                            // changed, so a V for a key not in the table stops
                                                            // the sync.
                                                            if (!UpdateDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, values))
                                                                return false;
                                                            break;
                                                        case "A":   // Annullamento record
                                                            if (!DeleteDataSet(DS.Key, DS.Description, getSchemaDataSetOutput.Fields, values))
                                                                return false;
                                                            count--;
                                                            break;
                                                        default:
                                                            Program.WriteLog("Tipo variazione '" + elementType + "' sconosciuta");
                                                            return false;
                                                    }
                                                    values = null;
                                                    elementDataVar = DateTime.MinValue;
                                                    elementType = null;
                                                }
                                                else if ((values != null) && (xmlReader.Name == elementName))
                                                {
                                                    // DATA_VAR and TIPO_VAR describe the change itself
                                                    // and are kept out of values, so they never reach
                                                    // the column lists.
                                                    if (elementName == "DATA_VAR")
                                                    {
                                                        if (!DateTime.TryParse(elementValue, out elementDataVar))
                                                            elementDataVar = DateTime.MinValue;
                                                    }
                                                    else if (elementName == "TIPO_VAR")
                                                    {
                                                        elementType = elementValue;
                                                    }
                                                    else
                                                    {
                                                        values.Add(elementName, elementValue);
                                                    }
                                                    elementName = null;
                                                    elementValue = null;
                                                }
                                                else
                                                {
                                                    if (xmlReader.Name != "DATASETVARIAZIONI")
                                                    {
                                                        Console.Write("Unexpected element <{0}>", xmlReader.Name);
                                                        return false;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                                page++;
                            }
                            // Unlike the full load, a mismatch here jumps back at once. With the
                            // registry row gone, the set is dropped and reloaded in full during
                            // this same run.
                            if (CountDataSet(DS.Key, DS.Description) == count)
                            {
                                // The update time read before paging becomes the base for the next
                                // incremental pass.
                                tableAdapter.Update(DS.Description, DS.UrlNews, DS.SchemaCode, dateMod, count, DS.Key);
                                Program.WriteLog(DateTime.Now.ToString() + " - " + DS.Key + ": " + DS.Description + " aggiornata (record " + count.ToString() + ", agg." + dateMod.ToString() + ")");
                            }
                            else
                            {
                                tableAdapter.Delete(DS.Key);
                                goto sync_start;
                            }
                        }
                    }
                }
                //
                Program.WriteLog(DateTime.Now.ToString() + " - FINE SINCRONIZZAZIONE TABELLE");
                //
                return true;
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Splits a large record file into parts, each wrapped in an ALLRECORDSDATASET root so the
        /// OPENXML path in InsertDataSet still matches. Part names are appended to xmlFiles, which
        /// may arrive null. A part is closed once its records pass m_GB characters, so it ends up
        /// holding just over that much. Whatever remains goes into a final part closed after the
        /// loop.
        /// </summary>
        private void SplitXml(string xmlFile, ref string[] xmlFiles)
        {
            int nFile = 0;
            int len = 0;
            XmlTextWriter writer = null;
            using (XmlReader reader = XmlReader.Create(xmlFile))
            {
                // MoveToContent skips the declaration. The root element is then passed over by
                // Read, since only RECORD elements are copied.
                reader.MoveToContent();
                while (!reader.EOF)
                { 
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "RECORD")
                    {
                        // ReadFrom consumes the whole RECORD and leaves the reader on the
                        // following node, which is why this branch does not call Read.
                        XElement el = XNode.ReadFrom(reader) as XElement;
                        if (el != null)
                        {
                            if (writer == null)
                            {
                                nFile++;
                                // ChangeExtension replaces the extension: bulk.xml as part 2
                                // becomes bulk.2.xml.
                                string fileName = Path.ChangeExtension(xmlFile, "." + nFile.ToString() + ".xml");
                                writer = new XmlTextWriter(fileName, Encoding.UTF8);
                                writer.WriteStartElement("ALLRECORDSDATASET");
                                writer.Flush();
                                len = 0;
                                // The array grows by one per part, keeping part order.
                                if (xmlFiles == null)
                                    xmlFiles = new string[1];
                                else
                                    Array.Resize(ref xmlFiles, xmlFiles.Length + 1);
                                xmlFiles[xmlFiles.Length-1] = fileName;
                            }
                            el.WriteTo(writer);
                            writer.Flush();
                            // Size is measured as the character length of the element's string
                            // form, not the bytes written.
                            len += el.ToString().Length;
                            // Once over the limit the part is closed and writer set to null, so
                            // the next record opens a new part.
                            if (len > m_GB)
                            {
                                writer.WriteEndElement();
                                writer.Flush();
                                writer.Close();
                                writer = null;
                            }
                        }
                    }
                    else
                        reader.Read();
                }
                // Closes the last part. It is still open unless the final record happened to cross
                // the limit.
                if(writer != null)
                {
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                    writer = null;
                }
            }
        }
        /// <summary>
        /// Bulk-loads one zip entry. The entry is extracted to the path in settings, overwriting it
        /// each time. SQL Server itself opens that path through OPENROWSET BULK, so the server must
        /// be able to reach the file under that name.
        /// </summary>
        private bool InsertDataSet(string Key, string Description, farma2sql.farmadatiM2.Field[] Fields, ZipArchiveEntry eZip)
        {
            try
            {
                string[] xmlFiles = null;
                eZip.ExtractToFile(farma2sql.Properties.Settings.Default.bulkxmlNetFile, true);
                // Integer division, so an entry is split only from 2 × 1,073,741,824 bytes up. An
                // entry of 1.5 times that gives 1 and stays one file; exactly twice gives 2 and is
                // split.
                if((eZip.Length / m_GB) > 1)
                {
                    SplitXml(farma2sql.Properties.Settings.Default.bulkxmlNetFile, ref xmlFiles);
                }
                // When no split happened, the extracted file itself is the only part.
                if(xmlFiles == null)
                {
                    xmlFiles = new string[1];
                    xmlFiles[0] = farma2sql.Properties.Settings.Default.bulkxmlNetFile;
                }

                for (int i=0; i<xmlFiles.Length;i++)
                { 

                    // Part numbers are logged only when there is more than one part.
                    if (xmlFiles.Length > 1)
                        Program.WriteLog(DateTime.Now.ToString() + " - " + eZip.Name + " p." + (i+1).ToString() + "/" + xmlFiles.Length.ToString());

                    string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                    // Script per part: read the file as one XML value, parse it into a document
                    // handle, insert every RECORD, then release the handle. Quotes in the path are
                    // doubled so it stays a valid string literal.
                    string query = "DECLARE @XML AS XML, @hDoc AS INT\r\n" +

                                    "SELECT @XML=CONVERT(XML, BulkColumn)\r\n" +
                                    "FROM OPENROWSET(BULK '" + xmlFiles[i].Replace("'", "''") + "', SINGLE_BLOB) AS x\r\n" +

                                    "EXEC sp_xml_preparedocument @hDoc OUTPUT, @XML\r\n" +

                                    "INSERT INTO [dbo].[" + tableName + "] (\r\n";
                    string queryValues = "SELECT ";
                    // Each WITH column reads the record's child element named by the field key,
                    // through the quoted column pattern, converts it to the field's type and feeds
                    // the matching table column.
                    string queryFields = "FROM OPENXML(@hDoc, N'/ALLRECORDSDATASET/RECORD')\r\n" +
                                    "WITH (";
                    bool first = true;
                    foreach (farma2sql.farmadatiM2.Field field in Fields)
                    {
                        if (!first)
                        {
                            query += ",\r\n";
                            queryValues += ",\r\n";
                            queryFields += ",\r\n";
                        }
                        // For field K1 described as "Unit price", with type DECIMAL and length
                        // 10,2, the three parts get [K1_Unit_price], [K1] and [K1] DECIMAL(10,2)
                        // 'K1'. A blank length leaves the type bare.
                        query += "\t[" + field.Key + "_" + field.Description.Replace(' ', '_') + "]";
                        queryValues += "\t[" + field.Key + "]";
                        queryFields += "\t[" + field.Key + "] " + field.Type + (String.IsNullOrWhiteSpace(field.Length) ? " " : "(" + field.Length + ") ") + "'" + field.Key + "' ";
                        first = false;
                    }
                    query += ")\r\n";
                    queryValues += "\r\n";
                    queryFields += ")\r\n" +
                                    "EXEC sp_xml_removedocument @hDoc";
                    SqlCommand cmd = new SqlCommand(query + queryValues + queryFields, m_sqlConn);
                    // The longer bulk timeout applies, since each part may hold about a gigabyte
                    // of XML.
                    cmd.CommandTimeout = m_bulkSQLtimeout;
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        private bool InsertDataSet(string Key, string Description, farma2sql.farmadatiM2.Field[] Fields, NameValueCollection values)
        {
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "INSERT INTO [dbo].[" + tableName + "] (\r\n";
                string queryValues = "VALUES (\r\n";
                // The command starts empty; text and connection are set once the statement is
                // complete.
                SqlCommand cmd = new SqlCommand();
                int paramIndex = 0;
                bool first = true;
                foreach (farma2sql.farmadatiM2.Field field in Fields)
                {
                    if (!first)
                    {
                        query += ",\r\n";
                        queryValues += ",\r\n";
                    }
                    query += "\t[" + field.Key + "_" + field.Description.Replace(' ', '_') + "]";
                    if (values[field.Key] != null)
                    {
                        string paramName = "@p" + (paramIndex++).ToString();
                        queryValues += "\t" + paramName;
                        cmd.Parameters.AddWithValue(paramName, values[field.Key]);
                    }
                    else
                        queryValues += "\tNULL";
                    first = false;
                }
                query += "\r\n" +
                        ")";
                queryValues += "\r\n" +
                                ")";
                cmd.CommandText = query + queryValues;
                cmd.Connection = m_sqlConn;
                cmd.CommandTimeout = m_SQLtimeout;
                return (cmd.ExecuteNonQuery() == 1);
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Updates one row located by the field whose IdNum is 1. That field goes into WHERE and
        /// every other schema field into SET, with absent values becoming NULL. Parameter numbers
        /// run across both parts in field order. Returns true only when exactly one row changed.
        /// </summary>
        private bool UpdateDataSet(string Key, string Description, farma2sql.farmadatiM2.Field[] Fields, NameValueCollection values)
        {
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "UPDATE [dbo].[" + tableName + "]\r\n" +
                                "SET ";
                string queryFilter = "WHERE ";
                SqlCommand cmd = new SqlCommand();
                int paramIndex = 0;
                bool first = true;
                foreach (farma2sql.farmadatiM2.Field field in Fields)
                {
                    // The key field is kept out of SET, so the row's key value itself is never
                    // rewritten.
                    if (field.IdNum == 1)
                    {
                        queryFilter += "[" + field.Key + "_" + field.Description.Replace(' ', '_') + "]=";
                        if (values[field.Key] != null)
                        {
                            string paramName = "@p" + (paramIndex++).ToString();
                            queryFilter += paramName;
                            cmd.Parameters.AddWithValue(paramName, values[field.Key]);
                        }
                        else
                            queryFilter += "NULL";
                    }
                    else
                    {
                        if (!first)
                            query += ",\r\n";
                        query += "\t[" + field.Key + "_" + field.Description.Replace(' ', '_') + "]";
                        query += "=";
                        if (values[field.Key] != null)
                        {
                            string paramName = "@p" + (paramIndex++).ToString();
                            query += paramName;
                            cmd.Parameters.AddWithValue(paramName, values[field.Key]);
                        }
                        else
                            query += "NULL";
                        first = false;
                    }
                }
                query += "\r\n";
                queryFilter += "\r\n";
                cmd.CommandText = query + queryFilter;
                cmd.Connection = m_sqlConn;
                cmd.CommandTimeout = m_SQLtimeout;
                return (cmd.ExecuteNonQuery() == 1);
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Deletes the row whose IdNum 1 field equals the record's value; the other fields in
        /// values play no part. Returns true only when exactly one row was removed, so cancelling a
        /// record absent from the table ends the sync with false.
        /// </summary>
        private bool DeleteDataSet(string Key, string Description, farma2sql.farmadatiM2.Field[] Fields, NameValueCollection values)
        {
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "DELETE FROM [dbo].[" + tableName + "]\r\n" +
                                "WHERE ";
                SqlCommand cmd = new SqlCommand();
                int paramIndex = 0;
                foreach (farma2sql.farmadatiM2.Field field in Fields)
                {
                    if (field.IdNum == 1)
                    {
                        query += "[" + field.Key + "_" + field.Description.Replace(' ', '_') + "]=";
                        if (values[field.Key] != null)
                        {
                            string paramName = "@p" + (paramIndex++).ToString();
                            query += paramName;
                            cmd.Parameters.AddWithValue(paramName, values[field.Key]);
                        }
                        else
                            query += "NULL";
                    }
                }
                query += "\r\n";
                cmd.CommandText = query;
                cmd.Connection = m_sqlConn;
                cmd.CommandTimeout = m_SQLtimeout;
                return (cmd.ExecuteNonQuery() == 1);
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Row count of a data-set table. After logging a failure, such as a missing table, it
        /// returns 0, the same value an empty table gives.
        /// </summary>
        private int CountDataSet(string Key, string Description)
        {
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "SELECT COUNT(*) FROM [dbo].[" + tableName + "]";
                SqlCommand cmd = new SqlCommand(query, m_sqlConn);
                cmd.CommandTimeout = m_SQLtimeout;
                return (int)cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return 0;
        }
        /// <summary>
        /// Creates the data-set table when missing: one nullable column per schema field, named
        /// Key_Description with the field's type and length. The IdNum 1 field becomes the NOT NULL
        /// primary key. An existing table is left as it is, whatever its columns; Sync drops it
        /// beforehand when the schema code changes. Empty stays true unless rows are found,
        /// including when the method fails.
        /// </summary>
        private bool CheckDataSet(string Key, string Description, farma2sql.farmadatiM2.Field[] Fields, out bool Empty)
        {
            Empty = true;
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName)\r\n" +
                                "CREATE TABLE [dbo].[" + tableName + "] (\r\n";
                bool first = true;
                foreach (farma2sql.farmadatiM2.Field field in Fields)
                {
                    if (!first)
                        query += ",\r\n";
                    // Type DECIMAL with length 10,2 gives DECIMAL(10,2); a blank length leaves
                    // just the type.
                    query += "\t[" + field.Key + "_" + field.Description.Replace(' ', '_') + "] " + field.Type + (String.IsNullOrWhiteSpace(field.Length) ? " " : "(" + field.Length + ") ");
                    if (field.IdNum == 1)
                    {
                        // The settings collation is added only when the type text contains
                        // upper-case CHAR, since collation applies to character columns alone.
                        if(field.Type.IndexOf("CHAR") >= 0)
                        { 
                            query += "COLLATE " + farma2sql.Properties.Settings.Default.PKeyCollation + " ";
                        }
                        query += "NOT NULL PRIMARY KEY";
                    }
                    else
                        query += "NULL";
                    first = false;
                }
                query += "\r\n)";
                SqlCommand cmd = new SqlCommand(query, m_sqlConn);
                cmd.Parameters.AddWithValue("@TableName", tableName);
                cmd.CommandTimeout = m_SQLtimeout;
                cmd.ExecuteNonQuery();
                // check empty
                if (CountDataSet(Key, Description) > 0)
                    Empty = false;
                return true;
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Drops a data-set table if present, returning true also when there was nothing to drop.
        /// </summary>
        private bool DropDataSet(string Key, string Description)
        {
            try
            {
                string tableName = "BDF2_" + Key + "_" + Description.Replace(' ', '_');
                string query = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName)\r\n" +
                                "DROP TABLE [dbo].[" + tableName + "]";
                SqlCommand cmd = new SqlCommand(query, m_sqlConn);
                cmd.Parameters.AddWithValue("@TableName", tableName);
                cmd.CommandTimeout = m_SQLtimeout;
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                Program.WriteLog(ex.Message);
            }
            return false;
        }
    }
}
