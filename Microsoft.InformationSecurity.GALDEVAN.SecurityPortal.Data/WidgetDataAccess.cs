/*
 * Calls SQL Server stored procedures that record which users are registered and which widgets each
 * user has, with position, expansion, title, state and version. Every public method gets the
 * shared SqlDatabase from GetDatabase, builds a stored-procedure command, binds its inputs and
 * usually one output parameter, runs it and converts the output or the reader rows to a .NET
 * value. On failure each method stores its own description in _lastErrorDescription and rethrows,
 * so callers still receive the exception. The database object is built on first use and reused for
 * the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Configuration;


namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Data
{
    public class WidgetDataAccess
    {
        /// <summary>
        /// This is the key looked up in the application's connectionStrings configuration;
        /// GetDatabase fails if no entry with this name exists.
        /// </summary>
        public const string ConnectionStringName = "PortalConnectionString";
        /// <summary>
        /// Holds the connection string that the cached _db was built from; it is set only inside
        /// GetDatabase.
        /// </summary>
        string _connectionString = null;
        /// <summary>
        /// Stays null until the first successful GetDatabase call, then is reused by every later
        /// call on this instance.
        /// </summary>
        SqlDatabase _db;
        /// <summary>
        /// Only the most recent failure is kept. A public method's catch runs after GetDatabase's
        /// catch, so its text replaces the "building the database object" text.
        /// </summary>
        string _lastErrorDescription = null;

        public WidgetDataAccess()
        {
            //empty ctor
        }


        /// <summary>
        /// Returns null rather than throwing when no connection string of that name is configured,
        /// leaving that decision to GetDatabase.
        /// </summary>
        private static string GetConnectionStringByName(string name)
        {
            string returnValue = null;
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings != null)
            {
                returnValue = settings.ConnectionString;
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the SqlDatabase once per instance. Later calls return the cached object without
        /// reading configuration again.
        /// </summary>
        private SqlDatabase GetDatabase()
        {
            try
            {
                if (_db != null)
                {
                    return _db;
                }

                _connectionString = WidgetDataAccess.GetConnectionStringByName(WidgetDataAccess.ConnectionStringName);
                // A null here means the configuration entry is absent. It is turned into an
                // exception so the catch below records it like any other build error.
                if (_connectionString == null)
                {
                    throw new Exception("Error in reading the connection string.");
                }
                _db = new SqlDatabase(_connectionString);
                return _db;
            }
            catch (Exception ex)
            {
                // Covers both the missing-string case and errors from the SqlDatabase constructor.
                // _db is still null afterwards, so the next call tries again from configuration.
                _lastErrorDescription = "Error in building the database object.";
                throw ex;
            }
        }
        
        public Boolean IsUserRegistered(string alias)
        {
            try
            {
                Database db = this.GetDatabase();

                Boolean retVal = false;
                string spName = "IsUserRegistered";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddOutParameter(cmd, "IsRegistered", DbType.Boolean, 1);
                db.ExecuteNonQuery(cmd);
                // If the procedure leaves the output unset, the value is DBNull and
                // Convert.ToBoolean throws InvalidCastException. The catch below records and
                // rethrows it instead of returning false.
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@IsRegistered"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "IsUserRegistered:: Error in executing IsUserRegistered.";
                throw ex;
            }
        }

        /// <summary>
        /// Returns the id from the GetUserId procedure's output; size 4 matches the 32-bit
        /// DbType.Int32.
        /// </summary>
        public int GetUserId(string alias)
        {
            try
            {
                Database db = this.GetDatabase();
                int retVal = 0;
                string spName = "GetUserId";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddOutParameter(cmd, "UserId", DbType.Int32, 4);
                db.ExecuteNonQuery(cmd);
                // A DBNull output makes Convert.ToInt32 throw, so the initial 0 is never returned
                // for a missing user id.
                retVal = Convert.ToInt32(db.GetParameterValue(cmd, "@UserId"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "GetUserId:: Error in executing GetUserId.";
                throw ex;
            }
        }

        /// <summary>
        /// Maps the 16-bit output code of CreateDefaultWidgets to a bool. Only exactly 1 gives
        /// true, so codes such as 0, 2 or -1 all give false.
        /// </summary>
        public Boolean CreateDefaultWidgets(string alias)
        {
            Int16 retVal = 0;
            try
            {
                Database db = this.GetDatabase();
                string spName = "CreateDefaultWidgets";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddOutParameter(cmd, "retVal", DbType.Int16, 2);
                db.ExecuteNonQuery(cmd);
                retVal = Convert.ToInt16(db.GetParameterValue(cmd, "@retVal"));
                if (retVal == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "CreateDefaultWidgets:: Error in executing CreateDefaultWidgets.";
                throw ex;
            }
        }

        /// <summary>
        /// Returns one dictionary per result row of GetWidgetInstances, keyed by column name, with
        /// every value converted to text.
        /// </summary>
        public List<Dictionary<string, string>> GetUserWidgetInstances(string alias)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "GetWidgetInstances";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "@UserAlias", DbType.String, alias);
                db.AddOutParameter(cmd, "@retVal", DbType.Int16, 2);

                List<Dictionary<string, string>> retList = new List<Dictionary<string, string>>();
                // The using block closes the reader even when building a row throws.
                using (IDataReader reader = db.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        Dictionary<string, string> row = new Dictionary<string, string>();
                        // Visits columns 0 through FieldCount - 1; for three columns, i takes 0, 1
                        // and 2.
                        for (int i = 0; i <= reader.FieldCount - 1; i++)
                        {
                            string fieldName = string.Empty;
                            string fieldValue = string.Empty;
                            fieldName = reader.GetName(i);
                            // A SQL NULL arrives as DBNull, whose ToString is an empty string, so
                            // callers cannot tell NULL from empty text.
                            fieldValue = reader.GetValue(i).ToString();
                            // Dictionary.Add throws ArgumentException if the result set repeats a
                            // column name, and the catch then fails the whole call.
                            row.Add(fieldName, fieldValue);
                        }
                        retList.Add(row);
                    }
                }
                return retList;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "GetUserWidgetInstances:: Error in executing GetUserWidgetInstances.";
                throw ex;
            }
        }


        /// <summary>
        /// Uses the same row-to-dictionary conversion as GetUserWidgetInstances, but for the
        /// GetWidgets procedure, which takes no user input.
        /// </summary>
        public List<Dictionary<string, string>> GetWidgetList()
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "GetWidgets";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddOutParameter(cmd, "@retVal", DbType.Int16, 2);

                List<Dictionary<string, string>> retList = new List<Dictionary<string, string>>();
                using (IDataReader reader = db.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        Dictionary<string, string> row = new Dictionary<string, string>();
                        for (int i = 0; i <= reader.FieldCount - 1; i++)
                        {
                            string fieldName = string.Empty;
                            string fieldValue = string.Empty;
                            fieldName = reader.GetName(i);
                            fieldValue = reader.GetValue(i).ToString();
                            row.Add(fieldName, fieldValue);
                        }
                        retList.Add(row);
                    }
                }
                return retList;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "GetWidgetList:: Error in executing GetWidgetList.";
                throw ex;
            }
        }

        /// <summary>
        /// Passes only UserAlias, WidgetId and Expanded to UpdateWidget and returns the procedure's
        /// RetVal output.
        /// </summary>
        public bool ModifyWidgetSize(string alias, int WidgetId,int Expanded)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "UpdateWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                // DbType.Int16 narrows Expanded when the command runs, so values outside -32768 to
                // 32767 fail at execution.
                db.AddInParameter(cmd, "Expanded", DbType.Int16, Expanded);
                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);
                
                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "ModifyWidgetSize:: Error in executing ModifyWidgetSize.";
                throw ex;
            }
        }


        /// <summary>
        /// Calls the same UpdateWidget procedure as ModifyWidgetSize, but supplies State in place
        /// of Expanded. Only the alias, id and state are passed in.
        /// </summary>
        public bool SaveWidgetState(string alias, int WidgetId, string State)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "UpdateWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                db.AddInParameter(cmd, "State", DbType.String, State);//the state of the widget
                
                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);

                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "SaveWidgetState:: Error in executing SaveWidgetState.";
                throw ex;
            }
        }

        /// <summary>
        /// Passes the grid position to UpdateWidget, with Row bound to OrderNo and Col bound to
        /// ColumnNo. Both are declared Int16, so a value such as 40000 fails when the command runs.
        /// </summary>
        public bool SaveWidgetPosition(string alias, int WidgetId, int Row, int Col)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "UpdateWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                db.AddInParameter(cmd, "ColumnNo", DbType.Int16, Col);//the column number of the widget
                db.AddInParameter(cmd, "OrderNo", DbType.Int16, Row);//the row number of the widget
                
                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);

                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "SaveWidgetPosition:: Error in executing SaveWidgetPosition.";
                throw ex;
            }
        }

        /// <summary>
        /// Inserts a widget for the user through AddWidget with every field supplied. Row, Col,
        /// Expanded and VersionNo are bound as Int16, so for example VersionNo 40000 fails at
        /// execution and reaches the catch.
        /// </summary>
        public bool AddWidget(string alias, int WidgetId, int Row, int Col, int Expanded, string Title, string State, int VersionNo)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "AddWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                db.AddInParameter(cmd, "ColumnNo", DbType.Int16, Col);//the column number of the widget
                db.AddInParameter(cmd, "OrderNo", DbType.Int16, Row);//the row number of the widget
                db.AddInParameter(cmd, "Expanded", DbType.Int16, Expanded);//if the widget is to be expanded
                db.AddInParameter(cmd, "Title", DbType.String, Title);// the title of the widget
                db.AddInParameter(cmd, "State", DbType.String, State);//the state of the widget
                db.AddInParameter(cmd, "VersionNo", DbType.Int16, VersionNo);//the version number of the widget

                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);

                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "AddWidget:: Error in executing AddWidget.";
                throw ex;
            }
        }

        /// <summary>
        /// Takes the same arguments as AddWidget and sends all of them to UpdateWidget, the
        /// procedure the three narrower save methods also call with partial sets.
        /// </summary>
        public bool UpdateWidget(string alias, int WidgetId, int Row, int Col, int Expanded, string Title, string State, int VersionNo)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "UpdateWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                db.AddInParameter(cmd, "ColumnNo", DbType.Int16, Col);//the column number of the widget
                db.AddInParameter(cmd, "OrderNo", DbType.Int16, Row);//the row number of the widget
                db.AddInParameter(cmd, "Expanded", DbType.Int16, Expanded);//if the widget is to be expanded
                db.AddInParameter(cmd, "Title", DbType.String, Title);// the title of the widget
                db.AddInParameter(cmd, "State", DbType.String, State);//the state of the widget
                db.AddInParameter(cmd, "VersionNo", DbType.Int16, VersionNo);//the version number of the widget

                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);

                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                // RetVal is read only after ExecuteNonQuery returns. A DBNull output makes
                // Convert.ToBoolean throw, so the failure surfaces through the catch rather than
                // as false.
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "UpdateWidget:: Error in executing UpdateWidget.";
                throw ex;
            }
        }

        /// <summary>
        /// Removes a widget by user alias and widget id through the DeleteWidget procedure and
        /// returns that procedure's boolean output.
        /// </summary>
        public bool DeleteWidget(string alias, int WidgetId)
        {
            try
            {
                Database db = this.GetDatabase();
                string spName = "DeleteWidget";
                DbCommand cmd = db.GetStoredProcCommand(spName);
                db.AddInParameter(cmd, "UserAlias", DbType.String, alias);
                db.AddInParameter(cmd, "WidgetId", DbType.Int32, WidgetId);
                db.AddOutParameter(cmd, "RetVal", DbType.Boolean, 1);

                db.ExecuteNonQuery(cmd);
                bool retVal = false;
                retVal = Convert.ToBoolean(db.GetParameterValue(cmd, "@RetVal"));
                return retVal;
            }
            catch (Exception ex)
            {
                _lastErrorDescription = "DeleteWidget:: Error in executing DeleteWidget.";
                throw ex;
            }

        }

    }
}
