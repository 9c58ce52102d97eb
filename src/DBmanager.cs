/*
 * Reads settings from the application configuration and runs text queries against MySQL using the
 * connection string in the ConnectionString_local setting. Each query helper creates its own
 * connection, opens it, runs one statement and closes it again, so no connection is shared between
 * calls. ExecuteDML runs its statement inside a transaction and commits only when at least one row
 * is affected; otherwise it rolls back and reports false.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using MySql;

    public class DBmanager
    {
        /// <summary>
        /// Every connection in this class is built from this value, so changing the
        /// ConnectionString_local setting points all queries at another database.
        /// </summary>
        public static string getConString()
        {
            return getApp("ConnectionString_local");
        }
        public static string getApp(String str)
        {
            return System.Configuration.ConfigurationManager.AppSettings[str];
        }
        public static void setApp(string strKey, string strValue)
        {
            System.Configuration.ConfigurationManager.AppSettings.Set(strKey, strValue);
        }

        /// <summary>
        /// Each call produces a new value from Guid.NewGuid with every hyphen removed.
        /// </summary>
        public static string getHash()
        {
            String sGUID = Util.GetString(Guid.NewGuid()).Replace("-", "");
            return sGUID;
        }
        /// <summary>
        /// The connection is returned unopened, and the caller is responsible for opening and
        /// disposing it.
        /// </summary>
        public static MySqlConnection GetMySqlCon()
        {
            MySqlConnection conn = new MySqlConnection(getConString());
            return conn;
        }
        /// <summary>
        /// Returns the first column of the first row, converted with Util.GetString; the connection
        /// is closed and disposed in the finally block even when the query throws.
        /// </summary>
        public static string exeScalar(string qstr)
        {
            MySqlConnection conn = new MySqlConnection(getConString());
            MySqlCommand cmd = new MySqlCommand();
            cmd.CommandText = qstr;
            cmd.CommandType = CommandType.Text;
            cmd.Connection = conn;
            conn.Open();
            String Result = "";
            try
            {
                Result = Util.GetString(cmd.ExecuteScalar());
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return Result;

        }

        /// <summary>
        /// Only the first result set is returned; any later result sets from a multi-statement
        /// query or procedure are dropped.
        /// </summary>
        public DataTable GetDataTable(string strQuery)
        {
            MySqlConnection vCon = GetMySqlCon();
            // GetMySqlCon always hands back a new, closed connection, so in practice this branch
            // always opens it.
            if (vCon.State == ConnectionState.Closed)
                vCon.Open();

            DataTable dt = new DataTable();
            try
            {
                dt = MySqlHelper.ExecuteDataset(vCon, CommandType.Text, strQuery).Tables[0];
            }
            finally
            {
                if (vCon.State == ConnectionState.Open)
                    vCon.Close();
                if (vCon != null) { vCon.Dispose(); vCon = null; }
            }

            return dt;
        }
        public string ExecuteScalar(string strQuery)
        {
            MySqlConnection vCon = GetMySqlCon();
            if (vCon.State == ConnectionState.Closed)
                vCon.Open();

            string Result = "";
            try
            {
                Result = Util.GetString(MySqlHelper.ExecuteScalar(vCon, CommandType.Text, strQuery));
            }
            finally
            {
                if (vCon.State == ConnectionState.Open)
                    vCon.Close();
                if (vCon != null) { vCon.Dispose(); vCon = null; }
            }

            return Result;
        }
        /// <summary>
        /// Example: an UPDATE that affects no rows rolls back and returns false, while one that
        /// affects three rows commits and returns true. If the statement throws, the transaction
        /// and connection are disposed and the exception is rethrown to the caller.
        /// </summary>
        public Boolean ExecuteDML(string strQuery)
        {
            MySqlConnection vCon = GetMySqlCon();
            if (vCon.State == ConnectionState.Closed)
            {
                vCon.Open();
            }

            MySqlTransaction vTransaction = vCon.BeginTransaction();
            int resultCount;
            try
            {
                resultCount = MySqlHelper.ExecuteNonQuery(vTransaction, CommandType.Text, strQuery);
            }
            catch
            {
                vTransaction.Dispose();
                vCon.Dispose();
                throw;
            }

            // The affected-row count decides between commit and rollback, so statements that
            // change nothing never commit.
            if (resultCount > 0)
            {
                vTransaction.Commit();
                vTransaction.Dispose();

                if (vCon.State == ConnectionState.Open)
                {
                    vCon.Close();
                    vCon.Dispose();
                }
                return true;
            }
            else
            {
                vTransaction.Rollback();
                vTransaction.Dispose();

                if (vCon.State == ConnectionState.Open)
                {
                    vCon.Close();
                    vCon.Dispose();
                }
                return false;
            }
        }

}
