/*
 * An Exception subclass that only passes a message, and optionally an inner exception, on to the
 * base constructors.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Xml.Serialization;


namespace Common
{
    public class SerializationException : Exception
    {
        public SerializationException(string msg)
            : base(msg)
        { }
        public SerializationException(string msg, Exception ex)
            : base(msg, ex)
        { }
    }
}
