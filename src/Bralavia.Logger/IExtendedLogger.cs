using System;

namespace Bralavia.Logger
{
    /// <summary>
    /// Levelled log used by the business logic and the data access layer.
    /// </summary>
    public interface IExtendedLogger
    {
        void Trace(string message);

        void Error(string message);

        /// <summary>
        /// Logs the exception and its inner exceptions; never throws.
        /// </summary>
        void Exception(Exception exception);
    }
}
