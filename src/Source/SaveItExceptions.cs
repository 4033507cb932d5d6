/*
 * Exceptions for saved data that is bad or missing, and for failed operations, which can also be
 * caught as InvalidOperationException.
 */
using System;

namespace SaveIt
{
    public class SaveItInvalidDataException : Exception
    {
        public SaveItInvalidDataException( string message ) : base( message ) { }
    }

    public class SaveItInvalidOperationException : InvalidOperationException
    {
        public SaveItInvalidOperationException( string message ) : base( message ) { }
    }
}
