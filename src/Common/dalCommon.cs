/*
 * Turns a location code into an Oracle connection string. It looks up that location's database
 * settings in a configuration database reached through the "ebc" connection string. It then builds
 * an inline connect descriptor from the first matching row's host, port, service name, user and
 * password. Both methods rethrow any exception they catch.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebApplication1.Common
{
    public class dalCommon
    {
        /// <summary>
        /// Read once for each instance from the "ebc" entry in the application configuration; the
        /// mapping query below runs against this database.
        /// </summary>
        string constr = ConfigurationManager.ConnectionStrings["ebc"].ConnectionString;
        public string GetConnectionByLocationCode(string LocationCode)
        {
            string connectionString = "";
            try
            {

                DataTable dt = new DataTable();
                // Matching ignores case: the column is upper-cased here and the parameter is
                // upper-cased below, so "abc" and "ABC" find the same rows. When several rows
                // match, only row 0 is used, so the ORDER BY decides which database wins.
                string query = "SELECT BC_DB_LOCATION.LOCATION_CODE,BC_DATABASE_CONFIG.* FROM BC_DB_LOCATION INNER JOIN BC_DATABASE_CONFIG ON BC_DATABASE_CONFIG.ID = BC_DB_LOCATION.DBCONFIG_ID  WHERE  UPPER(BC_DB_LOCATION.LOCATION_CODE)=:LocationCode ORDER BY DB_NAME, LOCATION_CODE";
                using (OracleConnection con = new OracleConnection(constr))
                {
                    using (OracleCommand cmd = new OracleCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("LocationCode", LocationCode.ToUpper());
                        using (OracleDataAdapter adap = new OracleDataAdapter(cmd))
                        {
                            adap.Fill(dt);
                        }
                    }
                }
                if (dt.Rows.Count > 0)
                {
                    connectionString = CreateConnectionString(dt.Rows[0]["HOST"].ToString(), dt.Rows[0]["PORT"].ToString(), dt.Rows[0]["SERVICE_NAME"].ToString(), dt.Rows[0]["USER_ID"].ToString(), dt.Rows[0]["PASSWORD"].ToString());
                }
                else
                {
                    // When nothing matches, this message text comes back in place of a connection
                    // string, so callers must compare against it before opening a connection.
                    return "No Database Mapping Found.";
                }
                return connectionString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string CreateConnectionString(string host, string port, string serviceName, string userId, string password)
        {
            string connectionString = "";
            try
            {
                // The values go into the descriptor exactly as given; for example, host db1, port
                // 1521 and service ORCL give (HOST=db1)(PORT=1521) and (SERVICE_NAME=ORCL).
                connectionString = "DATA SOURCE= (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + ")(PORT=" + port + "))(CONNECT_DATA=(SERVER=dedicated)(SERVICE_NAME=" + serviceName + ")));" +
                    "PERSIST SECURITY INFO=True;PASSWORD=" + password + ";USER ID=" + userId + ";Unicode=True;";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return connectionString;
        }

    }
}
