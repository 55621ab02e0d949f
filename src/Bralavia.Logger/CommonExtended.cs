using System;

namespace Bralavia.Logger
{
    public static class CommonExtended
    {
        /// <summary>
        /// Writes each level through the caller's ILogger, with the level in front.
        /// </summary>
        public class ExtendedLogger : IExtendedLogger
        {
            private readonly ILogger _logger;

            public ExtendedLogger(ILogger logger)
            {
                _logger = logger;
            }

            public void Trace(string message)
            {
                _logger.Write("TRACE " + message);
            }

            public void Error(string message)
            {
                _logger.Write("ERROR " + message);
            }

            public void Exception(Exception exception)
            {
                // A failing log must not hide the exception being reported.
                try
                {
                    _logger.Write("EXCEPTION " + exception);
                }
                catch
                {
                }
            }
        }
    }
}
