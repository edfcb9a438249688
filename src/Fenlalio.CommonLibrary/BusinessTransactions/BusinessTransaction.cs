using System;
using Fenlalio.CommonLibrary.Entities;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    /// <summary>
    /// The session that work inside its using block runs in. While open, it is its thread's
    /// current transaction; saves made inside it go to their stores as they are made.
    /// </summary>
    public class BusinessTransaction : IDisposable
    {
        [ThreadStatic]
        private static BusinessTransaction current;

        public BusinessTransaction(string userCode, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool option)
        {
            UserCode = userCode;
            ApplicationInfo = applicationInfo;
            SessionInfo = sessionInfo;
            ProcessInfo = processInfo;
            current = this;
        }

        public static BusinessTransaction Current { get { return current; } }

        public string UserCode { get; }

        public ApplicationInfo ApplicationInfo { get; }

        public SessionInfo SessionInfo { get; }

        public ProcessInfo ProcessInfo { get; }

        public void Dispose()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}
