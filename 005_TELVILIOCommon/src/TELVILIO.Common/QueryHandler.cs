/*
 * Runs raw SQL through Dapper on a connection string named in the app config, and opens and
 * disposes a new SqlConnection for each call.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace TELVILIO.Common.Handlers
{
    public class QueryHandler
    {
        private static string GetConnectionString(string connectionName)
        {
            // An unknown name gives a null entry, so reading ConnectionString then throws
            // NullReferenceException.
            return ConfigurationManager.ConnectionStrings[connectionName].ConnectionString;
        }

        public static int RunSQL(string connectionName, string sql, object param = null, int? commandTimeout = null)
        {
            using (var connection = new SqlConnection(GetConnectionString(connectionName)))
            {
                // Returns the number of affected rows; a null commandTimeout keeps the provider's
                // default.
                return connection.Execute(sql, param, commandTimeout: commandTimeout);
            }
        }

        public static List<T> GetData<T>(string connectionName, string sql, object param = null, int? commandTimeout = null)
        {
            using (var connection = new SqlConnection(GetConnectionString(connectionName)))
            {
                // ToList builds the whole list before the using block disposes the connection.
                return connection.Query<T>(sql, param, commandTimeout: commandTimeout).ToList();
            }
        }
    }
}
