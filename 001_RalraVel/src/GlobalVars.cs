using System;

namespace RalraVel
{
    /// <summary>
    /// State shared by the whole run: the log, the debug flag of the last message, the host
    /// version cached at login, and the flags DoClose and Abort set.
    /// </summary>
    internal static class GlobalVars
    {
        public static bool Debug = false;
        public static string HostVersion = null;
        public static Log log = null;
        /// <summary>
        /// Set by DoClose; the main loop ends the program when it sees it.
        /// </summary>
        public static volatile bool CloseProgram = false;
        /// <summary>
        /// Set by Abort while a job runs on the worker thread; the main loop clears it before the
        /// next command other than Abort.
        /// </summary>
        public static volatile bool aborted = false;
    }
}
