using System;
using System.IO;

namespace RalraVel
{
    /// <summary>
    /// Writes lines to the client connected on the program's pipe. Replies, status and progress
    /// lines come from several threads (the job, SSH progress readers, the pipe reader), so every
    /// write holds one lock and sends one whole line. With no client connected a line is dropped.
    /// </summary>
    internal static class PipeManager
    {
        static readonly object _lock = new object();
        static TextWriter _client;

        /// <summary>
        /// The connected client's writer, set by the main loop on connect and cleared on
        /// disconnect.
        /// </summary>
        public static TextWriter Client
        {
            set { lock (_lock) { _client = value; } }
        }

        public static void SendLineToClient(string line)
        {
            if (line == null) return;
            if (GlobalVars.Debug) Console.WriteLine("-> " + line);
            lock (_lock)
            {
                if (_client == null) return;
                try
                {
                    _client.Write(line + "\n");
                    _client.Flush();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    _client = null;
                }
            }
        }

        /// <summary>
        /// Without progress an INFOSTATUS line, with progress a PROGOP line.
        /// </summary>
        public static void SendOperationStatus(string operation, string node, string vm, string diskpath, int status, double? progress = null, long? bytesSent = null, long? bytesTotal = null)
        {
            if (progress == null)
            {
                SendLineToClient(JSONManager.PrepareToSendStatus(operation, node, vm, diskpath, status));
            }
            else
            {
                SendLineToClient(JSONManager.PrepareToSendProgress(operation, node, vm, diskpath, status, progress, bytesSent, bytesTotal));
            }
        }

        public static void SendDonwloadCompleted(string destFileName, string sourceFileName, long fileSize)
        {
            SendLineToClient(JSONManager.PrepareToSendDownloadedComplete(destFileName, sourceFileName, fileSize));
        }

        public static void SendUploadCompleted(string destFileName, string sourceFileName, long fileSize)
        {
            SendLineToClient(JSONManager.PrepareToSendUploadCompleted(destFileName, sourceFileName, fileSize));
        }
    }
}
