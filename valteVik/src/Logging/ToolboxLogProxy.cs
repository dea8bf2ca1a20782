/*
 * Bridges the toolbox logging interface to the plugin host log. ToolboxLogProxy takes each toolbox
 * LogEntryBag and translates its level to the host's level enum. It translates its context through
 * ToPlugKitLogContext and writes the message through the host passed to its constructor.
 * LogProxyExtensions holds only the context mapping, so the level mapping lives in WriteLog.
 */
using System;
using ZENMETIX.Toolbox.Data.Extensions;
using ZENMETIX.Toolbox.IO.Logging;

using LogEntryBag = ZENMETIX.Toolbox.IO.Logging.LogEntryBag;
using LogLevel    = ZENMETIX.Toolbox.IO.Logging.LogLevel;
using LogContext  = zenmetixXIO.PlugKit.Logging.LogContext;
using PlugKitLogLevel = zenmetixXIO.PlugKit.Logging.LogLevel;

namespace valteVik.Logging
{
    public static class LogProxyExtensions
    {
        public static LogContext ToPlugKitLogContext(this ZENMETIX.Toolbox.IO.Logging.LogContext self)
        {
            // Login entries go to the Security context and streams entries go to Streams. Every
            // other toolbox context falls back to Plugin, so no entry is left without a host
            // context.
            return self switch
            {
                ZENMETIX.Toolbox.IO.Logging.LogContext.LoginCtx   => LogContext.Security,
                ZENMETIX.Toolbox.IO.Logging.LogContext.StreamsCtx => LogContext.Streams,
                _                                            => LogContext.Plugin
            };
        }
    }
    
    public class ToolboxLogProxy : ILogger
    {
        private readonly zenmetixXIO.PlugKit.Plugin.IPluginHost mPluginHost__;

        public ToolboxLogProxy(zenmetixXIO.PlugKit.Plugin.IPluginHost pluginHost)
        {
            mPluginHost__ = pluginHost;
        }
        
        /**
         * Write a log entry
         *
         * @param {LogEntryBag} logBag
         */
        public void WriteLog(LogEntryBag logBag)
        {
            // Each toolbox level goes to the host level of the same meaning, and Info becomes
            // Information. The context is translated separately for every case.
            switch (logBag.Level)
            {
                case LogLevel.Warning:
                    mPluginHost__.WriteLog(PlugKitLogLevel.Warning, logBag.Context.ToPlugKitLogContext(), logBag.Message);
                    break;
                case LogLevel.Debug:
                    // Debug text is combined with a "DEBUG: " marker before writing, which sets it
                    // apart in the host log.
                    mPluginHost__.WriteLog(PlugKitLogLevel.Debug, logBag.Context.ToPlugKitLogContext(), "DEBUG: ".Append(logBag.Message));
                    break;
                case LogLevel.Info:
                    mPluginHost__.WriteLog(PlugKitLogLevel.Information, logBag.Context.ToPlugKitLogContext(), logBag.Message);
                    break;
                case LogLevel.Exception:
                    mPluginHost__.WriteLog(PlugKitLogLevel.Exception, logBag.Context.ToPlugKitLogContext(), logBag.Message);
                    break;
                case LogLevel.Error:
                    mPluginHost__.WriteLog(PlugKitLogLevel.Error, logBag.Context.ToPlugKitLogContext(), logBag.Message);
                    break;
                case LogLevel.Critical:
                    mPluginHost__.WriteLog(PlugKitLogLevel.Critical, logBag.Context.ToPlugKitLogContext(), logBag.Message);
                    break;
                
                // Any toolbox level without a case here is dropped silently, with no host call.
                default:
                    break;
            }
        }

    } //End of class ToolboxLogProxy
}
