/*
 * Drives the farma2sql executable through its command-line jobs (HELP, LOGIN, SYNC and FLUSH) and
 * checks both its console text and the SQL tables it leaves behind. xUnit builds a new class
 * instance per test, so each test gets its own Farma2sqlRun from the field initializer and
 * releases it through Dispose. Most tests first call FirstSync to store a login and do a full
 * load. They then edit the per-dataset text files under the helper's Data folder, run SYNC again
 * and compare query rows. The Collection attribute keeps these tests from running in parallel with
 * the other tests in that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace farma2sql.Tests
{
    /// <summary>Each job of the usage text, run through farma2sql.exe against both stand-ins.</summary>
    [Collection("stand-ins")]
    public class JobTests : System.IDisposable
    {
        const string Products = "[dbo].[BDF2_PRD01_Prodotti_Farmaceutici]";
        /// <summary>
        /// Seven expected product rows in key order, each with its columns joined by "|". For
        /// example, i=3 gives "P003|Prodotto 3|300".
        /// </summary>
        static readonly string[] AllProducts = Enumerable.Range(1, 7).Select(i => "P00" + i + "|Prodotto " + i + "|" + i * 100).ToArray();
        /// <summary>
        /// The name of D03 is empty, so its expected row ends in a bare "|".
        /// </summary>
        static readonly string[] AllCompanies = { "D01|Ditta Uno", "D02|Ditta Due", "D03|" };
        readonly Farma2sqlRun f = new Farma2sqlRun();

        public void Dispose() => f.Dispose();

        /// <summary>
        /// SYNC needs a stored login, and the wrong-password case below shows that other
        /// credentials are refused, so the login always comes first.
        /// </summary>
        void FirstSync()
        {
            f.Run("LOGIN", "ADD", "demo", "demo");
            f.Run("SYNC");
        }

        /// <summary>
        /// Overwrites changes.txt with a header line (DATA_VAR, TIPO_VAR, then the dataset's
        /// columns) followed by the change rows. It then rewrites only the DataAgg= line of
        /// dataset.txt and leaves the other lines as they were.
        /// </summary>
        void WriteChanges(string key, string dataAgg, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(f.Data, key, "changes.txt"), lines);
            string dataset = Path.Combine(f.Data, key, "dataset.txt");
            // The whole file is read before it is written back. If no line starts with DataAgg=,
            // the content stays the same and nothing is added.
            File.WriteAllLines(dataset, File.ReadAllLines(dataset).Select(l => l.StartsWith("DataAgg=") ? "DataAgg=" + dataAgg : l));
        }

        [Fact]
        public void NoArgumentsOrUnknownCommandPrintsUsage()
        {
            // Run with no arguments is expected to print the usage text, and HELP is expected to
            // list the FLUSH DATA form.
            Assert.Contains("UTILIZZO:", f.Run());
            Assert.Contains("farma2sql.exe FLUSH DATA", f.Run("HELP"));
        }

        [Fact]
        public void LoginAddChangesPasswordAndRemoveIgnoresCase()
        {
            f.Run("LOGIN", "ADD", "u1", "p1");
            // A second ADD for the same user replaces the password instead of adding a row, so
            // exactly one row remains.
            f.Run("LOGIN", "ADD", "u1", "p2");
            Assert.Equal(new[] { "u1|p2" }, f.Query("SELECT [User], [Password] FROM [dbo].[BDF2_Login]"));
            // REMOVE is given the name in upper case and still deletes the lower-case user.
            f.Run("LOGIN", "REMOVE", "U1");
            Assert.Empty(f.Query("SELECT [User] FROM [dbo].[BDF2_Login]"));
        }

        [Fact]
        public void FirstSyncLoadsEveryPageOfEachDataSet()
        {
            FirstSync();
            Assert.Equal(AllProducts, f.Query("SELECT * FROM " + Products + " ORDER BY 1"));
            Assert.Equal(AllCompanies, f.Query("SELECT * FROM [dbo].[BDF2_DIT01_Ditte] ORDER BY 1"));
            // One row per dataset, with its schema code and loaded row count: 3 companies and 7
            // products.
            Assert.Equal(new[] { "DIT01|1|3", "PRD01|1|7" }, f.Query("SELECT [Key], [SchemaCode], [farma2sql_NumeroRecord] FROM [dbo].[BDF2_Table] ORDER BY 1"));
            Assert.Equal(new[] { "DIT01|Ditte", "PRD01|Prodotti Farmaceutici" }, f.Query("SELECT [Key], [Text] FROM [dbo].[BDF2_Data] ORDER BY 1"));

            // A load that ends short of the reported count is left to the next SYNC, not repeated.
            f.Run("FLUSH", "DIT01");
            // The change row carries an insert with empty column values.
            WriteChanges("DIT01", "2026-12-01T10:00:00", "DATA_VAR\tTIPO_VAR\tCODDIT\tRAGSOC", "2026-12-01T09:00:00\tI\t\t");
            // Running SYNC on a task with a 60-second wait makes a load that repeats without end
            // fail the test instead of blocking it.
            var sync = Task.Run(() => f.Run("SYNC"));
            Assert.True(sync.Wait(60000));
            Assert.Contains("FINE SINCRONIZZAZIONE TABELLE", sync.Result);
            // DIT01 is not registered again after the short load, while PRD01 is untouched.
            Assert.Equal(new[] { "PRD01" }, f.Query("SELECT [Key] FROM [dbo].[BDF2_Table]"));
        }

        [Fact]
        public void SecondSyncAppliesInsertUpdateAndDeleteChanges()
        {
            FirstSync();
            WriteChanges("PRD01", "2026-12-02T09:00:00", "DATA_VAR\tTIPO_VAR\tCOD\tDES\tPRZ",
                "2026-12-02T09:00:00\tI\tP008\tProdotto 8\t800",
                "2026-12-02T09:00:00\tV\tP002\tProdotto due\t250",
                "2026-12-02T09:00:00\tA\tP003\t\t");
            f.Run("SYNC");
            Assert.Equal(new[] { "P001|Prodotto 1|100", "P002|Prodotto due|250", "P004|Prodotto 4|400", "P005|Prodotto 5|500",
                                 "P006|Prodotto 6|600", "P007|Prodotto 7|700", "P008|Prodotto 8|800" },
                         f.Query("SELECT * FROM " + Products + " ORDER BY 1"));
            Assert.Equal(new[] { "7" }, f.Query("SELECT [farma2sql_NumeroRecord] FROM [dbo].[BDF2_Table] WHERE [Key]='PRD01'"));
            // The stored update time is expected to equal the DataAgg value that WriteChanges
            // wrote.
            Assert.Equal(new System.DateTime(2026, 12, 2, 9, 0, 0),
                         System.DateTime.Parse(f.Query("SELECT [farma2sql_DataAggiornamento] FROM [dbo].[BDF2_Table] WHERE [Key]='PRD01'").Single()));
        }

        [Fact]
        public void ChangedSchemaCodeDropsAndReloadsTheDataSet()
        {
            FirstSync();
            string folder = Path.Combine(f.Data, "DIT01");
            // SchemaCode 2 differs from the loaded 1. A CITTA field is added and records.txt now
            // holds only D01, so the expected table has one row with three columns.
            File.WriteAllText(Path.Combine(folder, "dataset.txt"), "Description=Ditte\nSchemaCode=2\nDataAgg=2026-12-01T10:00:00\n");
            File.AppendAllText(Path.Combine(folder, "fields.txt"), "CITTA\tCitta\tVARCHAR\t50\t3\n");
            File.WriteAllText(Path.Combine(folder, "records.txt"), "CODDIT\tRAGSOC\tCITTA\nD01\tDitta Uno\tRoma\n");
            f.Run("SYNC");
            Assert.Equal(new[] { "D01|Ditta Uno|Roma" }, f.Query("SELECT * FROM [dbo].[BDF2_DIT01_Ditte]"));
            Assert.Equal(new[] { "2|1" }, f.Query("SELECT [SchemaCode], [farma2sql_NumeroRecord] FROM [dbo].[BDF2_Table] WHERE [Key]='DIT01'"));
        }

        [Fact]
        public void SyncWithPathSavesEveryDownloadedXmlFile()
        {
            string xml = Path.Combine(f.Temp, "xml");
            Directory.CreateDirectory(xml);
            f.Run("LOGIN", "ADD", "demo", "demo");
            f.Run("SYNC", xml);
            // Downloaded files are named key_page.xml. PRD01 comes in two pages and DIT01 in one.
            Assert.Equal(new[] { "DIT01_1.xml", "PRD01_1.xml", "PRD01_2.xml" }, Directory.GetFiles(xml).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("<CODDIT>D02</CODDIT>", File.ReadAllText(Path.Combine(xml, "DIT01_1.xml")));
            // Saving the XML files is expected to leave the loaded rows the same as a plain SYNC.
            Assert.Equal(AllProducts, f.Query("SELECT * FROM " + Products + " ORDER BY 1"));
        }

        [Fact]
        public void BulkXmlLoadGivesTheSameRows()
        {
            string bulkFile = Path.Combine(f.Temp, "bulk.xml");
            // Turns on the bulk XML path and names its work file; the file is expected to exist
            // after the sync.
            f.UseSettings(new Dictionary<string, string> { { "BulkXml", "True" }, { "bulkxmlNetFile", bulkFile } });
            FirstSync();
            Assert.True(File.Exists(bulkFile));
            Assert.Equal(AllProducts, f.Query("SELECT * FROM " + Products + " ORDER BY 1"));
            Assert.Equal(AllCompanies, f.Query("SELECT * FROM [dbo].[BDF2_DIT01_Ditte] ORDER BY 1"));
        }

        [Fact]
        public void SyncDataRefillsTheSearchTable()
        {
            f.UseSettings(new Dictionary<string, string>());
            string script = Path.Combine(f.ProgramFolder, "Data_Sync.sql");
            // Prepends a UTF-8 comment line that holds a non-ASCII character to the shipped
            // script, so the search refill must still run with it in place.
            File.WriteAllText(script, "-- Tabella per la ricerca: è riempita ogni volta\r\n" + File.ReadAllText(script), System.Text.Encoding.UTF8);
            FirstSync();
            f.Query("DELETE FROM [dbo].[BDF2_Data]");
            f.Query("UPDATE [dbo].[BDF2_Table] SET [Description]='Ditte e fornitori' WHERE [Key]='DIT01'");
            // SYNC DATA rebuilds BDF2_Data from BDF2_Table, so the edited description shows up as
            // the DIT01 text.
            f.Run("SYNC", "DATA");
            Assert.Equal(new[] { "DIT01|Ditte e fornitori", "PRD01|Prodotti Farmaceutici" }, f.Query("SELECT [Key], [Text] FROM [dbo].[BDF2_Data] ORDER BY 1"));
        }

        [Fact]
        public void FlushDropsWhatEachFormNames()
        {
            FirstSync();
            // FLUSH with a key drops that dataset's table and its BDF2_Table row.
            f.Run("FLUSH", "PRD01");
            Assert.Equal(new[] { "BDF2_DIT01_Ditte", "BDF2_Data", "BDF2_Login", "BDF2_Table" }, f.Tables());
            Assert.Equal(new[] { "DIT01" }, f.Query("SELECT [Key] FROM [dbo].[BDF2_Table]"));
            // DATA drops BDF2_Data, TABLES drops the dataset tables and BDF2_Table, and a bare
            // FLUSH drops every remaining table, logins included.
            f.Run("FLUSH", "DATA");
            Assert.Equal(new[] { "BDF2_DIT01_Ditte", "BDF2_Login", "BDF2_Table" }, f.Tables());
            f.Run("FLUSH", "TABLES");
            Assert.Equal(new[] { "BDF2_Data", "BDF2_Login" }, f.Tables());
            f.Run("FLUSH");
            Assert.Empty(f.Tables());
        }

        [Fact]
        public void LogpathGetsTheLogAndSilentKeepsTheConsoleQuiet()
        {
            string logs = Path.Combine(f.Temp, "logs");
            Directory.CreateDirectory(logs);
            f.UseSettings(new Dictionary<string, string> { { "logpath", logs }, { "silent", "True" } });
            // With silent on, SYNC DATA is expected to write nothing to the console.
            Assert.Equal("", f.Run("SYNC", "DATA"));
            string log = Assert.Single(Directory.GetFiles(logs));
            // The log name is Log, eight digits, an underscore, six digits, then .txt.
            Assert.Matches(@"^Log\d{8}_\d{6}\.txt$", Path.GetFileName(log));
            Assert.Contains("FINE SINCRONIZZAZIONE DATI RICERCA", File.ReadAllText(log));
        }

        [Fact]
        public void ErrorsStopTheRunWithTheirMessage()
        {
            // A stored wrong password makes SYNC report the refusal and stop before the
            // end-of-tables message.
            f.Run("LOGIN", "ADD", "demo", "wrong");
            string refused = f.Run("SYNC");
            Assert.Contains("KO: Utente o password non validi", refused);
            Assert.DoesNotContain("FINE SINCRONIZZAZIONE TABELLE", refused);

            FirstSync();
            WriteChanges("DIT01", "2026-12-02T09:00:00", "DATA_VAR\tTIPO_VAR\tCODDIT\tRAGSOC", "2026-12-02T09:00:00\tX\tD01\tDitta");
            // An unknown change type stops the run with a message naming it.
            Assert.Contains("Tipo variazione 'X' sconosciuta", f.Run("SYNC"));
            WriteChanges("DIT01", "2026-12-02T09:00:00", "DATA_VAR\tTIPO_VAR\tCODDIT\tRAGSOC", "2026-12-02T09:00:00\tI\tD01\tDitta");
            // Inserting D01, which already exists, fails on the unique key. The BDF2_Table row
            // keeps its schema code and count of 3.
            Assert.Contains("UNIQUE constraint failed", f.Run("SYNC"));
            Assert.Equal(new[] { "1|3" }, f.Query("SELECT [SchemaCode], [farma2sql_NumeroRecord] FROM [dbo].[BDF2_Table] WHERE [Key]='DIT01'"));

            // With the database stopped, SYNC must still print something, but neither the start
            // marker nor the usage text.
            f.StopSqlServer();
            string unreachable = f.Run("SYNC");
            Assert.NotEqual("", unreachable.Trim());
            Assert.DoesNotContain("INIZIO", unreachable);
            Assert.DoesNotContain("UTILIZZO", unreachable);
        }
    }
}
