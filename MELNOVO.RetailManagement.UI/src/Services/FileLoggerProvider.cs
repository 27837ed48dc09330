/*
 * Writes log entries as single lines to a per-day text file under the local application data
 * folder. FileLoggerProvider deletes files older than seven days when constructed and gives each
 * category a FileLogger carrying the minimum level. Every FileLogger shares one static lock, so
 * concurrent writes from any category append whole lines to the same day's file. Once that file
 * reaches 2 MB, further entries for the day are dropped.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace MELNOVO.RetailManagement.UI.Services
{
    /// <summary>
    /// Unattended file logging. Logs go to
    /// %LocalAppData%\ValleRia\logs\valleria-yyyy-MM-dd.log, kept for 7 days.
    /// </summary>
    internal sealed class FileLoggerProvider : ILoggerProvider
    {
        private const int RetainDays = 7;
        private readonly LogLevel _minLevel;

        public FileLoggerProvider(LogLevel minLevel = LogLevel.Information)
        {
            _minLevel = minLevel;
            PurgeOldLogs();
        }

        public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, _minLevel);

        public void Dispose()
        {
        }

        private static void PurgeOldLogs()
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValleRia", "logs");
                if (!Directory.Exists(dir)) return;
                // Age is judged by last write time rather than the date in the file name, so a
                // file appended to within the last seven days survives.
                var cutoff = DateTime.Now.AddDays(-RetainDays);
                foreach (var file in Directory.GetFiles(dir, "valleria-*.log"))
                {
                    if (File.GetLastWriteTime(file) < cutoff) File.Delete(file);
                }
            }
            catch
            {
            }
        }
    }

    internal sealed class FileLogger : ILogger
    {
        private const long MaxFileSizeBytes = 2 * 1024 * 1024;
        private static readonly object FileLock = new();
        private readonly string _name;
        private readonly LogLevel _minLevel;

        public FileLogger(string category, LogLevel minLevel)
        {
            _minLevel = minLevel;
            // Keeps only the text after the last dot, e.g. A.B.AppUpdateService logs as
            // AppUpdateService.
            _name = category.Contains('.') ? category[(category.LastIndexOf('.') + 1)..] : category;
        }

        public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel;

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => NullScope.Instance;

        void ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            var level = logLevel switch
            {
                LogLevel.Trace => "TRC",
                LogLevel.Debug => "DBG",
                LogLevel.Information => "INF",
                LogLevel.Warning => "WRN",
                LogLevel.Error => "ERR",
                LogLevel.Critical => "CRT",
                _ => "???"
            };
            var message = formatter(state, exception);
            if (exception != null) message += $"\n{exception}";
            // Applied after the exception text is appended, so a long stack trace can be cut; 4000
            // characters plus the marker is the longest message written.
            if (message.Length > 4000) message = message[..4000] + " [truncated]";

            var line = $"[{DateTime.Now:HH:mm:ss}] [{level}] [{_name}] {message}{Environment.NewLine}";

            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValleRia", "logs");
                Directory.CreateDirectory(dir);
                // The name uses the local date at write time, so entries after midnight start a
                // new file and the 2 MB cap starts over.
                var file = Path.Combine(dir, $"valleria-{DateTime.Now:yyyy-MM-dd}.log");

                lock (FileLock)
                {
                    // Size is checked before appending, so the last line written can push the file
                    // slightly past 2 MB; after that, every entry for that day is dropped.
                    if (File.Exists(file) && new FileInfo(file).Length >= MaxFileSizeBytes) return;
                    File.AppendAllText(file, line);
                }
            }
            catch
            {
                // Logging must never throw into the app.
            }
        }

        private sealed class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new();
            public void Dispose()
            {
            }
        }
    }
}
