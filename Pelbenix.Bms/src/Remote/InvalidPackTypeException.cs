/*
 * A plain exception type whose three constructors pass their message and inner exception straight
 * to Exception.
 */
using System;

namespace Pelbenix.Bms.Remote
{
    public class InvalidPackTypeException : Exception
    {
        public InvalidPackTypeException() : base() { }
        public InvalidPackTypeException(string msg) : base(msg) { }
        public InvalidPackTypeException(string msg,Exception inner) : base(msg,inner) { }
    }
}
