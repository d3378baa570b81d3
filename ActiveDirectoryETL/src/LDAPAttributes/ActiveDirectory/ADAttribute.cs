using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    /// <summary>
    /// A schema attribute as the component sees it: its name, directory syntax, multi-value flag,
    /// the .NET and pipeline types its values take, and the translation into them.
    /// </summary>
    public abstract class ADAttribute
    {
        protected ADAttribute(string name, string type, bool isMultiValue)
        {
            Name = name;
            ActiveDirectoryType = type;
            IsMultiValue = isMultiValue;
        }

        public string Name { get; private set; }

        public string ActiveDirectoryType { get; private set; }

        public bool IsMultiValue { get; private set; }

        /// <summary>
        /// Column length; zero for the fixed-width types.
        /// </summary>
        public virtual int MaxLength
        {
            get { return 0; }
        }

        public abstract Type DotNetTypeEquivalent { get; }

        public abstract DataType SSISTypeEquivalent { get; }

        public abstract object TranslateValueFromActiveDirectoryFormat(object adAttributeValue);
    }
}
