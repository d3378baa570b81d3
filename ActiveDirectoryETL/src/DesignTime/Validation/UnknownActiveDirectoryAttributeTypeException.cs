using System;
using System.Runtime.Serialization;

namespace ActiveDirectoryETL.DesignTime.Validation
{
    /// <summary>
    /// Thrown by ActiveDirectoryAttributeFactory for a schema syntax, or an attribute of a known
    /// syntax, that the component cannot translate.
    /// </summary>
    [Serializable]
    public class UnknownActiveDirectoryAttributeTypeException : Exception
    {
        public UnknownActiveDirectoryAttributeTypeException(string message) : base(message) { }

        protected UnknownActiveDirectoryAttributeTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
