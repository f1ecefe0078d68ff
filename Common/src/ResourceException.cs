/*
 * Exception type carrying a message and, through the second constructor, the inner exception that
 * caused it.
 */
namespace Common
{
    using System;
    using System.Data.Objects.DataClasses;

    public class ResourceException : Exception
    {
        public ResourceException(string msg)
            : base(msg) 
        { 
        }
        public ResourceException(string msg, Exception exception)
            : base(msg, exception) 
        {
        }
    }
}
