/*
 * Writes timestamped text lines to one file per target, keeping a single shared Logger for each
 * target in a static table. Log and GetLogger look up or create that object. Add then formats the
 * line and appends it under a per-logger lock, creating the folder on the way. Errors while
 * writing are swallowed, so logging never throws into its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Appends timestamped lines to one log file per target under LogDirectory.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// A relative path, so files land under the process's current directory unless this is
        /// changed before logging.
        /// </summary>
        public static string LogDirectory = "Logs";

        /// <summary>
        /// Shared by all threads and guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<LoggingTarget, Logger> loggers = new Dictionary<LoggingTarget, Logger>();

        public readonly LoggingTarget Target;

        /// <summary>
        /// A logger that is not enabled drops its lines.
        /// </summary>
        public bool Enabled;

        private Logger(LoggingTarget target, bool enabled)
        {
            Target = target;
            Enabled = enabled;
        }

        public string Filename => Path.Combine(LogDirectory, Target.ToString().ToLowerInvariant() + ".log");

        public static Logger GetLogger(LoggingTarget target, bool enabled = true)
        {
            lock (loggers)
            {
                // The flag applies only when the logger is first created or when it is true.
                // Passing false never turns off a logger that already exists.
                if (!loggers.TryGetValue(target, out Logger logger))
                    loggers[target] = logger = new Logger(target, enabled);
                else if (enabled)
                    logger.Enabled = true;
                return logger;
            }
        }

        public static void Log(string message, LoggingTarget target = LoggingTarget.Runtime, LogLevel level = LogLevel.Verbose)
        {
            // GetLogger runs with its default of true here, so logging through this method turns a
            // disabled logger back on.
            GetLogger(target).Add(message, level);
        }

        public void Add(string message, LogLevel level = LogLevel.Verbose)
        {
            if (!Enabled || message == null)
                return;

            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level.ToString().ToLowerInvariant() + "] " + message + Environment.NewLine;

            try
            {
                // Locking the logger serialises writes to its file. Different targets write
                // different files and don't wait on each other.
                lock (this)
                {
                    // Created on every write, so a removed folder comes back on the next line.
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Filename, line);
                }
            }
            catch { }
        }
    }
}
