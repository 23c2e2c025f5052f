/*
 * Writes log lines to the console, to a file, or both, through one shared logger instance that the
 * static WriteLine calls create on first use. The first file write in the process deletes any
 * existing file and starts a new one with a "Log started" header. Each later write appends a
 * timestamped line that carries the level name. File errors are caught and never reach the caller;
 * a failure while setting up the file turns off file logging for the rest of the run.
 */
using System;
using System.IO;
using System.Text;

namespace ElriBex
{
    public class JalriLixLogger
    {
        /// <summary>
        /// Common logging levels.<para/>
        /// Specifically, Error, Warning, Production are messages shown in a release environment.<para/>
        /// Debug logging only shows up in debug, or with options. Verbose is extra helpful info..
        /// </summary>
        public enum JalriLixLoggingLevel
        {
            Error,
            Warning,
            Production,
            Debug,
            Verbose,
            UserEngagementSpecific,
            DevelopmentDetails,
            QA,
            Diagnostic
        }

        /// <summary>
        /// Public and settable, so an instance of a subclass that overrides Log can be installed
        /// here before the first WriteLine; otherwise a plain instance is created lazily.
        /// </summary>
        public static JalriLixLogger LoggingInstance = null;
        public static string OutputFilePath = null;
        /// <summary>
        /// Static, so the delete-and-header step runs once per process. If OutputFilePath is
        /// changed after the first file write, the new path is neither cleared nor given a header.
        /// </summary>
        private static bool OutputFileVerified = false;
        public static bool OutputToConsole = false;

        public static void WriteLine(string line)
        {
            WriteLine(line, JalriLixLoggingLevel.Production);
        }

        public static void WriteLine(string line, JalriLixLoggingLevel level)
        {
            if(LoggingInstance == null)
            {
                LoggingInstance = new JalriLixLogger();
            }

            LoggingInstance.Log(line, level);
        }


        public virtual void Log(string line, JalriLixLoggingLevel level)
        {
            if(OutputToConsole)
            {
                Console.WriteLine(line);
            }

            // The console echo above still runs when no file path is set.
            if (string.IsNullOrWhiteSpace(OutputFilePath))
            {
                return;
            }

            if (!OutputFileVerified)
            {
                if (File.Exists(OutputFilePath))
                {
                    try
                    {
                        File.Delete(OutputFilePath);
                    }
                    catch(Exception)
                    {
                        // Clearing the path turns off file logging for every later call, since
                        // each one then returns at the empty-path check.
                        OutputFilePath = null;
                        return;
                    }
                }

                try
                {
                    using (StreamWriter outputFile = new StreamWriter(OutputFilePath, false, Encoding.UTF8))
                    {
                        outputFile.WriteLine("Log started " + AlmeZa.ConvertDateTimeToString(DateTime.Now));
                        outputFile.Flush();
                        outputFile.Close();
                    }
                }
                catch (Exception)
                {
                    OutputFilePath = null;
                    return;
                }

                OutputFileVerified = true;
            }

            try
            {
                using (StreamWriter outputFile = new StreamWriter(OutputFilePath, true, Encoding.UTF8))
                {
                    string time = AlmeZa.ConvertDateTimeToSortableString(DateTime.Now);
                    string logLevel = level.ToString();

                    // Each entry is the sortable timestamp, a comma, the level name, a colon and
                    // the message.
                    outputFile.WriteLine(time + ", " + logLevel + ": " + line);
                    outputFile.Flush();
                    outputFile.Close();
                }
            }
            catch (Exception)
            {
                // A failed append drops only this line; the path stays set, so the next call tries
                // again.
                return;
            }
        }
    }
}
