using System.Diagnostics;

namespace RpgMakerSaveEdit
{
    static class Log
    {
        public static void LogException(object exceptionObject)
        {
            // Written under the ".NET Runtime" source with event id 1026.
            using (var eventLog = new EventLog("Application", ".", ".NET Runtime"))
            {
                try
                { eventLog.WriteEntry(exceptionObject.ToString(), EventLogEntryType.Error, 1026); }
                catch { }
            }
        }
    }
}
