// Stand-in for the Data Access Application Block's SqlHelper (Microsoft.ApplicationBlocks.Data),
// which no registry serves: only the members the project calls, on real SqlClient.
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    if (p == null) continue;
                    // An input parameter left without a value goes as NULL, as the block did.
                    if ((p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput) && p.Value == null)
                        p.Value = System.DBNull.Value;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        private static void Detach(SqlCommand command)
        {
            // Parameters can be passed to another command later only once this one lets them go.
            command.Parameters.Clear();
        }

        /// <summary>
        /// Runs the command on a connection of its own, closed when done.
        /// </summary>
        private static T Execute<T>(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters, Func<SqlCommand, T> run)
        {
            // A null or empty connection string gets no check of its own and fails at Open with
            // InvalidOperationException (the same in ExecuteReader), where the block throws
            // ArgumentNullException for it first.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = CreateCommand(connection, commandType, commandText, commandParameters);
                T result = run(command);
                Detach(command);
                return result;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(connectionString, commandType, commandText, null);
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Execute(connectionString, commandType, commandText, commandParameters, command => command.ExecuteNonQuery());
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteScalar(connectionString, commandType, commandText, null);
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Execute(connectionString, commandType, commandText, commandParameters, command => command.ExecuteScalar());
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteDataset(connectionString, commandType, commandText, null);
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Execute(connectionString, commandType, commandText, commandParameters, command =>
            {
                DataSet ds = new DataSet();
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(ds);
                }
                return ds;
            });
        }

        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteReader(connectionString, commandType, commandText, null);
        }

        /// <summary>
        /// The reader owns the connection: closing the reader closes it.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                SqlCommand command = CreateCommand(connection, commandType, commandText, commandParameters);
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                // Parameters are cleared here even when some are output or return ones; the
                // block's reader path leaves them attached in that case, because their values
                // arrive only once the reader is closed.
                Detach(command);
                return reader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
    }
}
