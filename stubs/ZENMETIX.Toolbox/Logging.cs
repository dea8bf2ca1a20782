// Stand-in for the Toolbox's IO.Logging (the maker's library): the logger interface and its entry.
namespace ZENMETIX.Toolbox.IO.Logging
{
    public enum LogLevel { Debug, Info, Warning, Error, Exception, Critical }

    public enum LogContext { GeneralCtx, LoginCtx, StreamsCtx }

    public class LogEntryBag
    {
        public LogLevel Level { get; set; }
        public LogContext Context { get; set; }
        public string Message { get; set; }
    }

    public interface ILogger
    {
        void WriteLog(LogEntryBag logBag);
    }
}
