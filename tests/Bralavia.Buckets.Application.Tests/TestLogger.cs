using System.Collections.Generic;
using Bralavia.Logger;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// The caller's log, keeping every line it is given.
    /// </summary>
    public class TestLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public void Write(string message)
        {
            Lines.Add(message);
        }
    }
}
