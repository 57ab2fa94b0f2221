// Stand-in for the IBatisNet library (IBatisNet.DataMapper), written from this project's calls.
using System;

namespace IBatisNet.DataMapper
{
    public class DataMapperException : Exception
    {
        public DataMapperException(string message) : base(message) { }
        public DataMapperException(string message, Exception inner) : base(message, inner) { }
    }
}
