// Stand-in for the Jade.Logging library, which no registry serves: only the members that the
// upgrade steps use. Its loggers write nothing.
namespace Jade.Logging
{
    public interface ILog
    {
    }

    public static class LogManager
    {
        public static ILog GetLogger<T>()
        {
            return new Logger();
        }

        private sealed class Logger : ILog
        {
        }
    }
}
