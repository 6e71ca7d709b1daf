/*
 * Times a block of work: the constructor joins the user name and message with a tab and stores the
 * start ticks, and Dispose appends the elapsed seconds after another tab.
 */
using System;

namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Data {
    public class AuditTrail : IDisposable {
        string _Message;
        long _StartTicks;

        public AuditTrail( string userName, string message ) {
            _Message = userName + "\t" + message;
            _StartTicks = DateTime.Now.Ticks;
        }

        void IDisposable.Dispose() {
            string logMessage = _Message + "\t" + TimeSpan.FromTicks( DateTime.Now.Ticks - _StartTicks ).TotalSeconds.ToString();
        }
    }
}
