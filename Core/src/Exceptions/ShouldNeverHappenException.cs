/*
 * An Exception subclass whose only constructor takes the message text.
 */
using System;

namespace Core.Exceptions
{
    public class ShouldNeverHappenException : Exception
    {
        public ShouldNeverHappenException(string message) : base(message)
        {
        }
    }
}
