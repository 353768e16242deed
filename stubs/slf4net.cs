// Stand-in for slf4net, which NuGet doesn't serve: the members this library calls.
// Writes each message with its level and the logger's type name to standard error.
using System;

namespace slf4net
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }

        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Warn(Exception exception, string format, params object[] args);

        void Error(string format, params object[] args);
    }

    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type)
        {
            // A new console logger is made per call here; slf4net asks its configured factory
            // instead.
            return new ConsoleLogger(type.FullName);
        }

        private class ConsoleLogger : ILogger
        {
            private readonly string name;

            public ConsoleLogger(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Fixed true here; in slf4net the configured logger decides whether debug is enabled.
            /// </summary>
            public bool IsDebugEnabled => true;

            public void Debug(string format, params object[] args) => Write("DEBUG", string.Format(format, args));

            public void Info(string format, params object[] args) => Write("INFO", string.Format(format, args));

            public void Warn(string format, params object[] args) => Write("WARN", string.Format(format, args));

            public void Warn(Exception exception, string format, params object[] args) =>
                Write("WARN", string.Format(format, args) + " " + exception.Message);

            public void Error(string format, params object[] args) => Write("ERROR", string.Format(format, args));

            private void Write(string level, string message) => Console.Error.WriteLine("{0} {1} - {2}", level, name, message);
        }
    }
}
