/*
 * An exception that carries only a message; the protected serialization constructor works with
 * [Serializable] so instances can be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace LDAPETL.DesignTime.Validation
{
    [Serializable]
    public class MissingOutputColumnException : Exception
    {
        public MissingOutputColumnException(string message) : base(message) { }
        protected MissingOutputColumnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
