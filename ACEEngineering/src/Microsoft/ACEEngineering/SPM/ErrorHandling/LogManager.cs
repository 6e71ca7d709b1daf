/*
 * Writes exception reports to the Windows event log under a source named by the EventLogName
 * setting, creating that source on first use. LogErrorData formats the report through
 * GetErrorDetails. That method records the session ID, cookieless mode and request path, then each
 * exception in the inner-exception chain from outermost to innermost.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Web.SessionState;
using System.Web;
using System.Configuration;

namespace Microsoft.ACEEngineering.SPM.ErrorHandling
{
    public class LogManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LogManager()
        { }



        /// <summary>
        /// ouputs the log information
        /// </summary>
        /// <param name="exceptionObject"></param>
        /// <param name="httpSessionStateobject"></param>
        /// <param name="httpRequestobject"></param>
        public void LogErrorData(System.Exception exceptionObject, HttpSessionState httpSessionStateobject, HttpRequest httpRequestobject)
        {
            using (EventLog myLog = new EventLog())
            {
                // Read before the try, so a missing setting throws to the caller instead of being
                // dropped by the catch.
                String strSource = ConfigurationManager.AppSettings["EventLogName"].Trim();
                try
                {
                    // Creating a source needs rights the process may lack; that failure, like a
                    // failed write, lands in the catch.
                    if (!EventLog.SourceExists(strSource))
                    {
                        EventLog.CreateEventSource(strSource, strSource);
                    }

                    //Set the source name for writing log entries.
                    myLog.Source = strSource;

                    //Write an entry to the event log.
                    myLog.WriteEntry(GetErrorDetails(exceptionObject, httpSessionStateobject, httpRequestobject).ToString(), EventLogEntryType.Error, 1000);
                }
                catch
                {
                    // A failed log write is swallowed, so it does not raise a second exception to
                    // the caller.
                    return;
                }
            }
            
        }

        /// <summary>
        /// constructs the error log message
        /// </summary>
        /// <param name="exobject"></param>
        /// <param name="httpSessionStateobject"></param>
        /// <param name="httpRequestobject"></param>
        /// <returns></returns>
        private StringBuilder GetErrorDetails(Exception exobject, HttpSessionState httpSessionStateobject, HttpRequest httpRequestobject)
        {
            StringBuilder sbException = new StringBuilder();

            // Request based information
            sbException.Append("Session ID - " + httpSessionStateobject.SessionID.ToString() + "\n");
            sbException.Append("IsCookieless - " + httpSessionStateobject.IsCookieless.ToString() + "\n \n");
            sbException.Append("Request URL - " + httpRequestobject.Path.ToString() + "\n \n");

            // Get the exception details
            while (exobject != null)
            {
                sbException.Append("Exception Type:" + exobject.GetType().ToString() + "\n");
                sbException.Append("Error Message:" + exobject.Message.ToString() + "\n");
                sbException.Append("Error Source:" + exobject.Source.ToString() + "\n");
                sbException.Append("Target Site:" + exobject.TargetSite.ToString() + "\n");
                sbException.Append("Stack Trace:" + exobject.StackTrace.ToString() + "\n \n");

                exobject = exobject.InnerException;
            }

            // return the Exception details
            return sbException;

        }

    }
}
