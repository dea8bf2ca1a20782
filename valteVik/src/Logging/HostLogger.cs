/*
 * Forwards log4net events into the plugin host's log. Each event that passes the threshold has its
 * message, plus any exception text, written at the matching host level. The constructor sets the
 * threshold to Level.All, so nothing is filtered unless a caller raises it.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using zenmetixXIO.PlugKit.Logging;
using zenmetixXIO.PlugKit.Plugin;

namespace valteVik.Logging
{
    public class HostLogger : IAppender
    {
        public HostLogger(IPluginHost host)
        {
            Name      = "QualaTo BMS Logger";
            Threshold = Level.All;
            _host     = host;
        }

        private readonly IPluginHost _host;

        #region IAppender
        public string Name { get; set; }
        public Level Threshold { get; set; }

        public void DoAppend(LoggingEvent loggingEvent)
        {
            // Levels compare by value, so with Threshold at Warn a Debug or Info event returns
            // here with no output.
            if (Threshold > loggingEvent.Level)
            {
                return;
            }
            var message   = loggingEvent.MessageObject.ToString();
            var exception = loggingEvent.ExceptionObject;

            if (exception != null)
            {
                message = $"{message}{Environment.NewLine}{exception.ToString()}";
            }
            // Only Debug, Info, Warn, Error and Fatal are mapped, and Fatal shares Error. Any
            // other level, such as Trace, reaches no branch and is not written.
            if (loggingEvent.Level == Level.Debug)
            {
                _host.WriteLog(LogLevel.Debug, message);
            }
            else if (loggingEvent.Level == Level.Info)
            {
                _host.WriteLog(LogLevel.Information, message);
            }
            else if (loggingEvent.Level == Level.Warn)
            {
                _host.WriteLog(LogLevel.Warning, message);
            }
            else if (loggingEvent.Level == Level.Error || loggingEvent.Level == Level.Fatal)
            {
                _host.WriteLog(LogLevel.Error, message);
            }
        }

        public void Close()
        {
            //nothing to do
        }
        #endregion
    }
}
