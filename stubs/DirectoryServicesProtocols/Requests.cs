// Stand-in for System.DirectoryServices.Protocols (Mono ships only an empty shell of it): the
// requests, controls and enumerations this project's code calls. See LdapConnection.cs for the work.
using System.Collections;
using System.Collections.Specialized;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// Only three of .NET's AuthType values exist here; others such as Ntlm, Kerberos and External
    /// are missing.
    /// </summary>
    public enum AuthType { Anonymous = 0, Basic = 1, Negotiate = 2 }

    public enum SearchScope { Base = 0, OneLevel = 1, Subtree = 2 }

    /// <summary>
    /// PhantomRoot, which .NET also defines, is missing from this stub.
    /// </summary>
    [Flags]
    public enum SearchOption { DomainScope = 1 }

    /// <summary>
    /// SecurityMasks here has only Owner; .NET also defines Group, Dacl and Sacl.
    /// </summary>
    [Flags]
    public enum SecurityMasks { Owner = 1 }

    public abstract class DirectoryRequest
    {
        public DirectoryControlCollection Controls { get; } = new DirectoryControlCollection();
    }

    public class SearchRequest : DirectoryRequest
    {
        public SearchRequest()
        {
        }

        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            if (attributeList != null) Attributes.AddRange(attributeList);
        }

        public string DistinguishedName { get; set; }

        /// <summary>An LDAP filter string; null searches for every object.</summary>
        public object Filter { get; set; }

        public SearchScope Scope { get; set; } = SearchScope.Subtree;

        public StringCollection Attributes { get; } = new StringCollection();
    }

    public class DirectoryControl
    {
        private readonly byte[] value;

        public DirectoryControl(string type, byte[] value, bool isCritical)
        {
            Type = type;
            this.value = value;
            IsCritical = isCritical;
        }

        public string Type { get; }
        public bool IsCritical { get; }

        public virtual byte[] GetValue()
        {
            return value;
        }
    }

    public class DirectoryControlCollection : CollectionBase
    {
        public int Add(DirectoryControl control)
        {
            return List.Add(control);
        }
    }

    /// <summary>Simple paged results control (RFC 2696): realSearchControlValue ::= SEQUENCE { size INTEGER, cookie OCTET STRING }.</summary>
    public class PageResultRequestControl : DirectoryControl
    {
        public PageResultRequestControl(int pageSize) : base("1.2.840.113556.1.4.319", null, true)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; set; }

        public byte[] Cookie { get; set; } = new byte[0];

        public override byte[] GetValue()
        {
            return Ber.Sequence(Ber.Integer(PageSize), Ber.OctetString(Cookie ?? new byte[0]));
        }
    }

    public class PageResultResponseControl : DirectoryControl
    {
        internal PageResultResponseControl(bool isCritical, byte[] value) : base("1.2.840.113556.1.4.319", value, isCritical)
        {
            var reader = new Ber.Reader(value);
            reader.Enter(0x30);
            // The size is read and dropped, so this stub has no TotalCount, which .NET's
            // PageResultResponseControl exposes.
            reader.ReadInteger();
            Cookie = reader.Read(0x04);
        }

        public byte[] Cookie { get; }
    }

    /// <summary>Active Directory's search options control (LDAP_SERVER_SEARCH_OPTIONS_OID): SEQUENCE { flags INTEGER }.</summary>
    public class SearchOptionsControl : DirectoryControl
    {
        public SearchOptionsControl(SearchOption flags) : base("1.2.840.113556.1.4.1340", null, true)
        {
            SearchOption = flags;
        }

        public SearchOption SearchOption { get; }

        public override byte[] GetValue()
        {
            return Ber.Sequence(Ber.Integer((int) SearchOption));
        }
    }

    /// <summary>Active Directory's security descriptor flags control (LDAP_SERVER_SD_FLAGS_OID): SEQUENCE { flags INTEGER }.</summary>
    public class SecurityDescriptorFlagControl : DirectoryControl
    {
        public SecurityDescriptorFlagControl(SecurityMasks masks) : base("1.2.840.113556.1.4.801", null, true)
        {
            SecurityMasks = masks;
        }

        public SecurityMasks SecurityMasks { get; }

        public override byte[] GetValue()
        {
            return Ber.Sequence(Ber.Integer((int) SecurityMasks));
        }
    }
}
