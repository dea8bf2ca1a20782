// Stand-in for the host's plug-in SDK (Logging): the levels and contexts of the host's log.
namespace zenmetixXIO.PlugKit.Logging
{
    public enum LogLevel { Debug, Information, Warning, Error, Exception, Critical }

    public enum LogContext { Plugin, Security, Streams }
}
