/*
 * Static wrapper around one Serilog logger that writes Error, Information and Warning entries to
 * files under the site's ~/Logs folder.
 */
using System;
using System.Web;
using Serilog;
using Serilog.Events;

namespace TELVILIO.Common.Handlers
{
    public class LoggerHandler
    {
        private static readonly ILogger _errorLogger;

        static LoggerHandler()
        {
            // Runs on the first use of the class and needs HttpContext.Current for MapPath. The
            // sink settings are: all levels from Verbose up, a 1 GB size limit per file, a new
            // file each day with the date appended to "log-", and the newest 31 files kept.
            _errorLogger = new LoggerConfiguration()
                .WriteTo.File(HttpContext.Current.Server.MapPath("~/Logs/log-.txt"), LogEventLevel.Verbose,
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    null, 1024L * 1024L * 1024L, null, false, false, null, RollingInterval.Day, false,
                    31, null, null, null)
                .CreateLogger();
        }

        public static void Error(string msg)
        {
            _errorLogger.Error(msg);
        }

        public static void Info(string msg)
        {
            _errorLogger.Information(msg);
        }

        public static void Warning(string msg)
        {
            _errorLogger.Warning(msg);
        }
    }
}
