/*
 * Exception carrying only a message, with no extra data.
 */
using System;

namespace Octodiff.Core
{
    public class UsageException : Exception
    {
        public UsageException(string message)
            : base(message)
        {
        }
    }
}
