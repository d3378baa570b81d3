// Stand-in for System.DirectoryServices.Protocols (Mono ships only an empty shell of it): the
// responses, entries, attributes and exceptions this project's code calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// This stub holds only the message and controls; .NET's DirectoryResponse also carries
    /// ResultCode, MatchedDN, Referral and RequestId.
    /// </summary>
    public abstract class DirectoryResponse
    {
        internal DirectoryResponse(string errorMessage, DirectoryControl[] controls)
        {
            ErrorMessage = errorMessage;
            Controls = controls;
        }

        /// <summary>The server's diagnostic message; null when it sent none.</summary>
        public string ErrorMessage { get; }

        public DirectoryControl[] Controls { get; }
    }

    public class SearchResponse : DirectoryResponse
    {
        internal SearchResponse(string errorMessage, DirectoryControl[] controls, SearchResultEntryCollection entries)
            : base(errorMessage, controls)
        {
            Entries = entries;
        }

        public SearchResultEntryCollection Entries { get; }
    }

    public class SearchResultEntryCollection : ReadOnlyCollectionBase
    {
        internal SearchResultEntryCollection(IEnumerable<SearchResultEntry> entries)
        {
            InnerList.AddRange(entries.ToList());
        }

        public SearchResultEntry this[int index]
        {
            get { return (SearchResultEntry) InnerList[index]; }
        }
    }

    public class SearchResultEntry
    {
        internal SearchResultEntry(string distinguishedName, SearchResultAttributeCollection attributes)
        {
            DistinguishedName = distinguishedName;
            Attributes = attributes;
        }

        public string DistinguishedName { get; }

        public SearchResultAttributeCollection Attributes { get; }
    }

    /// <summary>The attributes of an entry by name; names match case-insensitively, as in LDAP.</summary>
    public class SearchResultAttributeCollection : DictionaryBase
    {
        private readonly List<DirectoryAttribute> attributes = new List<DirectoryAttribute>();

        internal SearchResultAttributeCollection(IEnumerable<DirectoryAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                this.attributes.Add(attribute);
                Dictionary.Add(attribute.Name.ToLowerInvariant(), attribute);
            }
        }

        public DirectoryAttribute this[string attributeName]
        {
            get { return (DirectoryAttribute) Dictionary[attributeName.ToLowerInvariant()]; }
        }

        /// <summary>The names as the server sent them.</summary>
        public ICollection AttributeNames
        {
            get { return attributes.Select(attribute => attribute.Name).ToArray(); }
        }

        public ICollection Values
        {
            get { return attributes.ToArray(); }
        }

        public bool Contains(string attributeName)
        {
            return Dictionary.Contains(attributeName.ToLowerInvariant());
        }
    }

    /// <summary>
    /// An attribute's values: each is a string when it is valid UTF-8 text, else a byte[] (as .NET does).
    /// </summary>
    public class DirectoryAttribute : CollectionBase
    {
        private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

        public DirectoryAttribute(string name, params object[] values)
        {
            Name = name;
            // Values are added without any check in this stub; .NET accepts only string, byte[]
            // and Uri values and throws ArgumentException for any other.
            foreach (var value in values) List.Add(value);
        }

        public string Name { get; }

        public object this[int index]
        {
            get { return List[index]; }
        }

        /// <summary>All values as <paramref name="valuesType"/>: typeof(string) or typeof(byte[]).</summary>
        public object[] GetValues(Type valuesType)
        {
            if (valuesType == typeof(string))
                return List.Cast<object>().Select(value => value as string ?? StrictUtf8.GetString((byte[]) value)).ToArray<string>();
            if (valuesType == typeof(byte[]))
                return List.Cast<object>().Select(value => value as byte[] ?? StrictUtf8.GetBytes((string) value)).ToArray<byte[]>();
            throw new ArgumentException("The value type is not valid. It must be string or byte[].", "valuesType");
        }

        internal static object Decode(byte[] value)
        {
            try
            {
                return StrictUtf8.GetString(value);
            }
            catch (ArgumentException)
            {
                return value;
            }
        }
    }

    public class DirectoryException : Exception
    {
        public DirectoryException(string message) : base(message)
        {
        }
    }

    /// <summary>A failure of the connection or bind; ErrorCode is the LDAP result (or client error) code.</summary>
    public class LdapException : DirectoryException
    {
        public LdapException(string message) : base(message)
        {
        }

        public LdapException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>A request the server answered with a result other than success.</summary>
    public class DirectoryOperationException : DirectoryException
    {
        /// <summary>
        /// Unlike .NET's DirectoryOperationException, which keeps the failed response in its
        /// Response property, this one keeps only the message.
        /// </summary>
        public DirectoryOperationException(string message) : base(message)
        {
        }
    }

    /// <summary>The messages .NET gives for LDAP result codes and client errors.</summary>
    internal static class ErrorMessages
    {
        private static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            {1, "An operation error occurred."}, {2, "A protocol error occurred."},
            {3, "The time limit set by the server-side time limit parameter was exceeded."},
            {4, "The size limit was exceeded."}, {7, "The authentication method is not supported."},
            {8, "A more secure authentication method is required for this server."},
            {10, "A referral was returned from the server."}, {11, "The administration limit on the server was exceeded."},
            {12, "The server does not support the control. The control is critical."},
            {13, "Confidentiality is required."}, {16, "The requested attribute does not exist."},
            {17, "The attribute type specified to the directory service is not defined."},
            {18, "An inappropriate matching occurred."}, {19, "A constraint violation occurred."},
            {21, "The syntax is invalid."}, {32, "The object does not exist."},
            {34, "The distinguished name contains invalid syntax."}, {48, "Inappropriate authentication."},
            {49, "The supplied credential is invalid."}, {50, "The user has insufficient access rights."},
            {51, "The server is busy."}, {52, "The server is unavailable."},
            {53, "The server cannot handle directory requests."}, {80, "An unknown error occurred."},
            {81, "The LDAP server is unavailable."}, {82, "A local error occurred."},
            {84, "A decoding error occurred."}, {85, "The operation was aborted because the client side timeout limit was exceeded."},
            {87, "The search filter is invalid."}, {91, "The connection cannot be established."}
        };

        public static string For(int code)
        {
            string message;
            return Messages.TryGetValue(code, out message) ? message : "An unknown error occurred.";
        }
    }
}
