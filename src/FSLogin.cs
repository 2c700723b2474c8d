/*
 * Manages the login table: creates it if missing, drops it, and adds or removes user rows. Table
 * statements are raw SQL on the shared connection with existence guards, so repeating them does
 * not fail. Row changes go through the generated BDF2_LoginTableAdapter. Every method logs
 * exception messages and returns false instead of throwing.
 */
using System;
using System.Data.SqlClient;

namespace farma2sql
{
    class FSLogin
    {
        private SqlConnection m_sqlConn;
        private int m_SQLtimeout;

        public FSLogin(SqlConnection connection, int timeout)
        {
            m_sqlConn = connection;
            m_SQLtimeout = timeout > 30 ? timeout : 30;
        }

        public bool CheckTable()
        {
            try
            {
                string sCmd = "IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='BDF2_Login')\r\n" +
                            "CREATE TABLE [dbo].[BDF2_Login] (\r\n" +
                            "\t[User] VARCHAR(50) COLLATE " + Properties.Settings.Default.PKeyCollation + " NOT NULL PRIMARY KEY,\r\n" +
                            "\t[Password] VARCHAR(50) NOT NULL\r\n" +
                           ")";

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
                string sCmd = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='BDF2_Login')\r\n" +
                            "DROP TABLE [dbo].[BDF2_Login]";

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

        public bool Add(string User, string Password)
        {
            // Add works as insert-or-replace: deleting the user first means a second Add for the
            // same user changes the password instead of violating the primary key. If the delete
            // throws, nothing is inserted.
            if (Remove(User))
            {
                try
                {
                    farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter lAdapter =
                        new farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter();

                    lAdapter.Insert(User, Password);

                    return true;
                }
                catch (Exception e)
                {
                    Program.WriteLog(e.Message);
                }
            }

            return false;
        }

        public bool Remove(string User)
        {
            try
            {
                farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter lAdapter =
                    new farma2sql.farmaTableAdapters.BDF2_LoginTableAdapter();

                // The adapter is built without m_sqlConn or m_SQLtimeout. Its Delete return value
                // is ignored, so removing a user who does not exist still returns true.
                lAdapter.Delete(User);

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
