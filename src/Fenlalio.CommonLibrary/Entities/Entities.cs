/*
 * Context objects handed to a BusinessTransaction, plus EntityList, a List with nothing added,
 * which holds address fields.
 */
using System;
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Entities
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }

        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }

        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo
    {
    }

    public class EntityList<T> : List<T>
    {
    }
}
