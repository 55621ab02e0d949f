namespace Bralavia.Logger
{
    /// <summary>
    /// The caller's log: the program that creates a BucketsController hands in its own.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes one line, already prefixed with its level.
        /// </summary>
        void Write(string message);
    }
}
