// Stand-in for Enterprise Library's Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase,
// which no registry serves: a Database over System.Data.SqlClient.
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString)
        {
        }

        protected override DbConnection CreateConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// SQL Server names parameters with "@".
        /// </summary>
        protected override string BuildParameterName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }
    }
}
