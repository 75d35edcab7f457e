using System.Threading;
using UnityEngine;

namespace com.drarezo.errorhandler
{
    public partial class ErrorHandler
    {
        /// <summary>
        /// May run on any thread: it only takes a ticket and writes its slot of the ring, and
        /// Update moves the entries into Logs on the main thread.
        /// </summary>
        private void HandleLogThreaded(string condition, string stackTrace, LogType type)
        {
            if (!ShouldSaveLog(type))
            {
                return;
            }

            long ticketId = Interlocked.Increment(ref BufferTicketId);
            logEntryBuffer[ticketId % LOG_BUFFER_LENGTH] = new LogEntry()
            {
                condition = condition,
                stackTrace = stackTrace,
                type = type
            };
        }
    }
}
