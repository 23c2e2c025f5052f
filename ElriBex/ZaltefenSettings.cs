using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ElriBex
{
    public static class ZaltefenSettings
    {
        /// <summary>
        /// Hands the command-line arguments of a second start to the instance already running,
        /// over the named pipe that bears the app's single-instance id (AppGuid, then UserGuid).
        /// </summary>
        public static bool PassCommandLineArgsToSingleInstance(string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrEmpty(ZaltefenWindowsEnvironment.AppGuid))
            {
                return false;
            }

            // Must equal the name the running instance listens on; it is built like the mutex id,
            // either AppGuid or AppGuid-UserGuid.
            string pipeName = ZaltefenWindowsEnvironment.AppGuid;
            if (!string.IsNullOrEmpty(ZaltefenWindowsEnvironment.UserGuid))
            {
                pipeName = pipeName + "-" + ZaltefenWindowsEnvironment.UserGuid;
            }

            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Waits at most 3000 ms; a timeout throws, is logged, and gives false.
                    pipe.Connect(3000);
                    using (StreamWriter writer = new StreamWriter(pipe, Encoding.UTF8))
                    {
                        foreach (string arg in args)
                        {
                            // One argument per line in UTF-8; disposing the writer flushes it
                            // before the pipe closes.
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to pass command-line arguments to the running instance.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                return false;
            }

            return true;
        }
    }
}
