/*
 * Runs SQL scripts read from .sql files against a shared, already open connection: one ensures the
 * data table exists, one drops it, and one synchronises using the longer bulk timeout. Each public
 * method loads its script and executes it as one non-query command. On any exception it logs the
 * message and returns false instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Data.SqlClient;

namespace farma2sql
{
    class FSData
    {
        private SqlConnection m_sqlConn;
        private int m_SQLtimeout;
        private int m_bulkSQLtimeout;

        public FSData(SqlConnection connection, int timeout, int bulktimeout)
        {
            m_sqlConn = connection;
            // Values are floored rather than validated: a configured 10 becomes 30 seconds and a
            // bulk value of 100 becomes 300. Zero, which SqlCommand treats as no limit, is raised
            // to the floor too.
            m_SQLtimeout = timeout > 30 ? timeout : 30;
            m_bulkSQLtimeout = bulktimeout > 300 ? bulktimeout : 300;
        }

        private string LoadScript(string script)
        {
            char[] chars;

            // The path is relative to the current working directory, so Data_Sync reads
            // .\Data_Sync.sql; a missing file throws and the calling method returns false.
            using (StreamReader sr = File.OpenText(@".\" + script + ".sql"))
            {
                chars = new char[sr.BaseStream.Length];
                // A byte-order mark or a multi-byte character gives fewer characters than bytes.
                Array.Resize(ref chars, sr.Read(chars, 0, (int)sr.BaseStream.Length));
            }

            StringBuilder csText = new StringBuilder();

            foreach (char c in chars)
                csText.Append(c);

            return csText.ToString();
        }

        public bool CheckTable()
        {
            try
            {
                string sCmd = LoadScript("Data_CheckTable");

                SqlCommand cmd = new SqlCommand(sCmd, m_sqlConn) { CommandTimeout = m_SQLtimeout };

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                Program.WriteLog(e.Message);
            }

            return false;
        }

        public bool DropTable()
        {
            try
            {
                string sCmd = LoadScript("Data_DropTable");

                SqlCommand cmd = new SqlCommand(sCmd, m_sqlConn) { CommandTimeout = m_SQLtimeout };

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                Program.WriteLog(e.Message);
            }

            return false;
        }

        public bool Sync()
        {
            try
            {
                Program.WriteLog(DateTime.Now.ToString() + " - INIZIO SINCRONIZZAZIONE DATI RICERCA");
  
                string sCmd = LoadScript("Data_Sync");

                // Only this command gets the bulk timeout, and the log lines written before and
                // after it bracket its execution time.
                SqlCommand cmd = new SqlCommand(sCmd, m_sqlConn) { CommandTimeout = m_bulkSQLtimeout };

                cmd.ExecuteNonQuery();
                
                Program.WriteLog(DateTime.Now.ToString() + " - FINE SINCRONIZZAZIONE DATI RICERCA");

                return true;
            }
            catch (Exception e)
            {
                Program.WriteLog(e.Message);
            }

            return false;
        }
    }
}
