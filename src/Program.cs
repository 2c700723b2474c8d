/*
 * Command-line entry point that opens one SQL connection and ensures the login, table and data
 * tables exist. It then dispatches LOGIN, SYNC or FLUSH to FSLogin, FSTable and FSData, and prints
 * usage when a command is unknown, malformed or fails. WriteLog is the shared sink for all
 * classes: it echoes to the console unless silent, and appends to a timestamped log file that Main
 * opens only when arguments are given.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace farma2sql
{
    class Program
    {
        static bool m_Silent = Properties.Settings.Default.silent;
        static string m_LogFile = Properties.Settings.Default.logpath;
        static FileStream m_LogStream = null;
        static StreamWriter m_Log = null;

        public static void WriteLog(string Text)
        {
            if (!m_Silent)
                Console.WriteLine(Text);

            if(m_Log != null)
            {
                m_Log.WriteLine(Text);

                // Flushing after every line keeps the file complete even if the process ends
                // abruptly.
                m_Log.Flush();
            }
        }
        static void Main(string[] args)
        {
            bool bNeedHelp = true;

            // With no arguments, no log file is opened and no connection is made, so the usage
            // text below reaches only the console, and nothing at all when silent.
            if (args != null && args.Length >= 1)
            {
                if(!String.IsNullOrWhiteSpace(m_LogFile))
                {
                    if(!m_LogFile.EndsWith("\\"))
                        m_LogFile += "\\"; 

                    m_LogFile += "Log" + DateTime.Now.ToString("ddMMyyyy_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".txt";

                    // CreateNew throws if the file already exists, so two runs started within the
                    // same second collide. FileShare.Read lets the log be read while it is being
                    // written.
                    m_LogStream = new FileStream(m_LogFile, FileMode.CreateNew, FileAccess.Write, FileShare.Read);

                    m_Log = new StreamWriter(m_LogStream);
                }

                int SQLtimeout = farma2sql.Properties.Settings.Default.SQLcommandTimeoutSeconds;
                int bulkSQLtimeout = farma2sql.Properties.Settings.Default.SQLbulkxmlTimeoutSeconds;

                SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["farma2sql.Properties.Settings.FarmaDatiConnectionString"].ConnectionString);

                try
                {
                    cn.Open();
                }
                catch (Exception e)
                {
                    WriteLog(e.Message);

                    // A failed open returns before the usage text, so connection errors are
                    // reported only by their message.
                    return;
                }

                FSLogin fLogin = new FSLogin(cn, SQLtimeout);
                
                FSTable fTable = new FSTable(cn, SQLtimeout, bulkSQLtimeout);
                
                FSData fData = new FSData(cn, SQLtimeout, bulkSQLtimeout);

                // Short-circuiting means a failed check skips the later ones, and no command runs
                // unless all three tables are in place; bNeedHelp then stays true.
                if (fLogin.CheckTable() && fTable.CheckTable() && fData.CheckTable())
                {
                    switch (args[0].ToUpper())
                    {
                        case "FLUSH":
                            {
                                bool bDropped = false;

                                if (args.Length == 1)
                                    bDropped |= fLogin.DropTable();

                                // Unlike args[0], args[1] is compared case-sensitively here. FLUSH
                                // TABLES drops every FSTable table, and FLUSH DATA skips both
                                // branches and drops only the data table. Any other value, such as
                                // FLUSH tables, is passed as the table key.
                                if ((args.Length == 1) || (args.Length >= 2 && args[1] == "TABLES"))
                                    bDropped |= fTable.DropTable(true, null);
                                else if (args.Length >= 2 && args[1] != "DATA")
                                    bDropped |= fTable.DropTable(true, args[1]);

                                if ((args.Length == 1) || (args.Length >= 2 && args[1] == "DATA"))
                                    bDropped |= fData.DropTable();

                                bNeedHelp = !bDropped;
                            }
                            break;

                        case "LOGIN":
                            if (args.Length >= 2)
                            {
                                switch (args[1].ToUpper())
                                {
                                    case "ADD":
                                        // A missing user or password leaves bNeedHelp true, so
                                        // short argument lists print usage.
                                        if (args.Length >= 4)
                                            bNeedHelp = !fLogin.Add(args[2], args[3]);

                                        break;

                                    case "REMOVE":
                                        if (args.Length >= 3)
                                            bNeedHelp = !fLogin.Remove(args[2]);

                                        break;
                                }
                            }

                            break;

                        case "SYNC":
                            if (args.Length >= 2 && args[1] == "DATA")
                                bNeedHelp = !fData.Sync();
                            else
                                bNeedHelp = !fTable.Sync(args.Length >= 2 ? args[1] : null, farma2sql.Properties.Settings.Default.BulkXml)
                                   || !fData.Sync();
                            break;
                    }
                }

                try
                {
                    cn.Close();
                }
                catch (Exception e)
                {
                    WriteLog(e.Message);
                }
            }

            if (bNeedHelp) {
                WriteLog("");
                WriteLog("UTILIZZO:");
                WriteLog("");
                WriteLog("farma2sql.exe LOGIN ADD {user} {password} -> Aggiunge un nuovo utente o modifica la password di un utente esistente");
                WriteLog("farma2sql.exe LOGIN REMOVE {user} -> Elimina un nuovo utente");
                WriteLog("farma2sql.exe SYNC [{saveXMLpath}] -> Sincronizza i dati delle tabelle e della ricerca fulltext");
                WriteLog("farma2sql.exe SYNC DATA -> Sincronizza i dati della ricerca fulltext");
                WriteLog("farma2sql.exe FLUSH -> Elimina tutte tabelle i dati per la ricerca fulltext e le login");
                WriteLog("farma2sql.exe FLUSH TABLES -> Elimina tutte le tabelle");
                WriteLog("farma2sql.exe FLUSH {tablekey} -> Elimina la tabella specificata");
                WriteLog("farma2sql.exe FLUSH DATA -> Elimina i dati per la ricerca fulltext");
            }
        }
    }
}
