/*
 * Appends one line per call to the given file: local time, INFO or ERROR, then the message. Each
 * call opens and closes the file and creates it when missing.
 */
using System;
using System.IO;

namespace Toolbox.Core.Helpers
{
    /// <summary>
    /// Appends timestamped lines to the log file.
    /// </summary>
    public class Logger
    {
        private readonly string _path;

        public Logger(string path)
        {
            _path = path;
        }

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message) =>
            File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
    }
}
