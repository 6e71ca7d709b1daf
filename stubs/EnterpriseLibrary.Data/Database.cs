// Stand-in for Enterprise Library's Data Access Application Block
// (Microsoft.Practices.EnterpriseLibrary.Data), which no registry serves: only the members the
// project calls, on real ADO.NET.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;

        protected Database(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");
            this.connectionString = connectionString;
        }

        protected abstract DbConnection CreateConnection();

        protected string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>
        /// Parameter names get the provider's prefix when the caller leaves it off.
        /// </summary>
        protected virtual string BuildParameterName(string name)
        {
            return name;
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            DbCommand command = CreateConnection().CreateCommand();
            command.CommandText = storedProcedureName;
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, DBNull.Value);
        }

        private void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = BuildParameterName(name);
            parameter.DbType = dbType;
            parameter.Size = size;
            parameter.Direction = direction;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[BuildParameterName(name)].Value;
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            // This runs on the connection GetStoredProcCommand put on the command and disposes it
            // afterwards, so a command with no connection throws NullReferenceException;
            // Enterprise Library instead attaches a connection of its own to the command at each
            // run.
            using (DbConnection connection = command.Connection)
            {
                connection.Open();
                try
                {
                    return command.ExecuteNonQuery();
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The reader owns the connection: closing the reader closes it.
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = command.Connection;
            connection.Open();
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
    }
}
