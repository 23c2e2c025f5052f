/*
 * Forms a thin static front over the native logging calls. The five level methods all go through
 * LogMessage, which casts LogLevel straight to _SQLogLevel. Start begins logging at a level and
 * SetLoggingLevel changes it later, and both translate LogLevel with the same switch. Setup in
 * DittoDirectorNative calls Start and then EnableConsoleOutput.
 */
namespace Zaltefen
{
    /// <summary>
    /// Higher numbers mean more detail, from Error at 0 to Verbose at 4.
    /// </summary>
    public enum LogLevel
    {
        Error = 0,
        Warning = 1,
        Info = 2,
        Debug = 3,
        Verbose = 4,
    }

    public partial class Logger
    {
        public static void Debug(string tag, string message)
        {
            LogMessage(LogLevel.Debug, tag, message);
        }

        public static void Error(string tag, string message)
        {
            LogMessage(LogLevel.Error, tag, message);
        }

        public static void Info(string tag, string message)
        {
            LogMessage(LogLevel.Info, tag, message);
        }

        public static void Verbose(string tag, string message)
        {
            LogMessage(LogLevel.Verbose, tag, message);
        }

        public static void Warning(string tag, string message)
        {
            LogMessage(LogLevel.Warning, tag, message);
        }

        // _SQLogLevel keeps LogLevel's order, so the cast maps the levels as Start does.
        public static void LogMessage(LogLevel level, string tag, string message)
        {
            Module1.SQLogMessage((_SQLogLevel)level, tag, message);
        }

        public static void EnableConsoleOutput()
        {
            Module1.SQLogEnableConsoleOutput();
        }

        public static void EnableSystemOutput()
        {
            Module1.SQLogEnableSystemOutput();
        }

        public static void SetLoggingLevel(LogLevel level)
        {
            // Any value outside the five named levels keeps the default V, so (LogLevel)7 logs at
            // verbose. The order of the cases does not matter.
            _SQLogLevel squirrel_level = _SQLogLevel.V;
            switch (level) {
            case LogLevel.Error:
                squirrel_level = _SQLogLevel.E;
                break;

            case LogLevel.Warning:
                squirrel_level = _SQLogLevel.W;
                break;

            case LogLevel.Info:
                squirrel_level = _SQLogLevel.I;
                break;

            case LogLevel.Verbose:
                squirrel_level = _SQLogLevel.V;
                break;

            case LogLevel.Debug:
                squirrel_level = _SQLogLevel.D;
                break;
            }
            Module1.SQLogUpdateLevel(squirrel_level);
        }

        /// <summary>
        /// Uses the same mapping as SetLoggingLevel but passes the level to SQLogStart. For
        /// example, Warning becomes W and SQLogStart(W) is called.
        /// </summary>
        public static void Start(LogLevel level)
        {
            _SQLogLevel squirrel_level = _SQLogLevel.V;
            switch (level) {
            case LogLevel.Error:
                squirrel_level = _SQLogLevel.E;
                break;

            case LogLevel.Warning:
                squirrel_level = _SQLogLevel.W;
                break;

            case LogLevel.Info:
                squirrel_level = _SQLogLevel.I;
                break;

            case LogLevel.Verbose:
                squirrel_level = _SQLogLevel.V;
                break;

            case LogLevel.Debug:
                squirrel_level = _SQLogLevel.D;
                break;
            }
            Module1.SQLogStart(squirrel_level);
        }
    }
}
