using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace RalraVel
{
    /// <summary>
    /// The agent's start: serves the named pipe GlobalConstants.PrefixNamedPipe, one client at a
    /// time, one JSON command per line. One OperationManager holds the session for the whole run.
    /// Commands run one after another on a worker thread, so the pipe keeps being read while a long
    /// job runs: an Abort line is handed to the OperationManager at once and sets the abort flag,
    /// which is cleared again before the next command. Each non-null reply goes back as one line.
    /// The program ends when DoClose sets GlobalVars.CloseProgram.
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            var manager = new OperationManager();
            var commands = new BlockingCollection<string>();

            var worker = new Thread(() =>
            {
                foreach (string line in commands.GetConsumingEnumerable())
                {
                    GlobalVars.aborted = false;
                    Run(manager, line);
                    if (GlobalVars.CloseProgram) break;
                }
            });
            worker.Start();

            var listener = new Thread(() => Listen(manager, commands)) { IsBackground = true };
            listener.Start();

            worker.Join();
            return 0;
        }

        static void Run(OperationManager manager, string line)
        {
            try
            {
                PipeManager.SendLineToClient(manager.DoOperation(line));
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(ErrorCodes.OPFAILED.ToString(), "DoOperation EX: " + ex.Message);
            }
        }

        static void Listen(OperationManager manager, BlockingCollection<string> commands)
        {
            var utf8 = new UTF8Encoding(false);
            while (!GlobalVars.CloseProgram)
            {
                using (var server = new NamedPipeServerStream(GlobalConstants.PrefixNamedPipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    server.WaitForConnection();
                    var reader = new StreamReader(server, utf8);
                    PipeManager.Client = new StreamWriter(server, utf8);
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Trim() == "") continue;
                            if (IsAbort(line))
                            {
                                Run(manager, line);
                            }
                            else
                            {
                                commands.Add(line);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                    PipeManager.Client = null;
                }
            }
        }

        static bool IsAbort(string line)
        {
            var json = JSONManager.ParseJSONFromString(line);
            return json != null && json.TryXPath("$.op") && json.XText == Operation.Abort;
        }
    }
}
