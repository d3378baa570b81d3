/*
 * Looks up one attribute's definition in an LDAP server's schema and turns it into an
 * LdapAttributeMetaMap; it also reads the default naming context. Each lookup first reads
 * subschemaSubentry from the RootDSE, then fetches every attributeTypes value of that entry.
 * Nothing is cached, so each call costs two requests and a scan of the whole list. Candidate
 * values are chosen by a substring test and confirmed by parsing them into tokens, and a
 * definition without its own SYNTAX inherits one by following SUP. Both GetAttributeMetaData
 * overloads share this lookup and differ only in how the map is built.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text.RegularExpressions;
using DirectoryServicesProtocolsExtensions.LdapConnection.MetaData;
using DirectoryServicesProtocolsExtensions.MetaData;

namespace DirectoryServicesProtocolsExtensions.LdapConnection
{
    /// <summary>
    /// Reads attribute definitions from the directory's subschema (the entry the RootDSE names in
    /// subschemaSubentry) and naming contexts from the RootDSE.
    /// </summary>
    public static class Schema
    {
        /// <summary>
        /// Splits an attributeTypes value (RFC 4512) into quoted strings, parentheses and words.
        /// </summary>
        private static readonly Regex DefinitionToken = new Regex(@"'[^']*'|[()]|[^\s()']+");

        /// <summary>
        /// Returns null when the schema does not define the attribute.
        /// </summary>
        public static LdapAttributeMetaMap GetAttributeMetaData(System.DirectoryServices.Protocols.LdapConnection ldapConnection, string attributeName, LdapMetaMapFactory ldapMetaMapFactory)
        {
            var definition = FindAttributeTypeDefinition(ldapConnection, attributeName);
            return definition == null
                ? null
                : ldapMetaMapFactory.CreateLdapAttributeMetaMap(definition.Name, definition.Syntax, definition.IsSingleValued);
        }

        /// <summary>
        /// Types the attribute through LdapToDotNetSemanticMapper's own name and syntax lists
        /// instead of a factory's groups; returns null when the schema does not define it.
        /// </summary>
        public static LdapAttributeMetaMap GetAttributeMetaData(System.DirectoryServices.Protocols.LdapConnection ldapConnection, string attributeName)
        {
            var definition = FindAttributeTypeDefinition(ldapConnection, attributeName);
            if (definition == null)
                return null;

            // The raw type depends on the syntax alone; the name and syntax pair decides whether a
            // semantic type and converter are added.
            var rawType = LdapTypeToRowDotNetTypeMapper.GetRawDotNetType(definition.Syntax);
            if (!LdapToDotNetSemanticMapper.DoesAttributeValueHasDifferentSemanticMeaning(definition.Name, definition.Syntax))
                return new LdapAttributeMetaMap(definition.Name, rawType, null, null, !definition.IsSingleValued, false);

            return new LdapAttributeMetaMap(definition.Name, rawType,
                LdapToDotNetSemanticMapper.GetDotNetSemanticType(definition.Name, definition.Syntax),
                new DecodeLdapValue(LdapToDotNetSemanticMapper.GetDotNetSemanticConverter(definition.Name, definition.Syntax)),
                !definition.IsSingleValued, false);
        }

        /// <summary>
        /// Reads defaultNamingContext from the RootDSE; a directory that cannot be reached gives
        /// an empty name, as a machine outside any domain does.
        /// </summary>
        public static string GetDefaultNamingContextDN(System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            try
            {
                // Only LdapException becomes an empty name; any other exception from the read
                // reaches the caller.
                return ReadRootDseAttribute(ldapConnection, "defaultNamingContext");
            }
            catch (LdapException)
            {
                return string.Empty;
            }
        }

        private static string ReadRootDseAttribute(System.DirectoryServices.Protocols.LdapConnection ldapConnection, string attributeName)
        {
            // A base-scope search of the empty DN reads the RootDSE, asking only for the one
            // attribute.
            var rootDse = (SearchResponse) ldapConnection.SendRequest(
                new System.DirectoryServices.Protocols.SearchRequest(string.Empty, "(objectClass=*)", SearchScope.Base, attributeName));
            return (string) rootDse.Entries[0].Attributes[attributeName][0];
        }

        /// <summary>
        /// Names compare ignoring case; the definition keeps the name as the schema spells it.
        /// A definition without SYNTAX takes the one of its SUP chain.
        /// </summary>
        private static AttributeTypeDefinition FindAttributeTypeDefinition(System.DirectoryServices.Protocols.LdapConnection ldapConnection, string attributeName)
        {
            var subschemaDN = ReadRootDseAttribute(ldapConnection, "subschemaSubentry");
            var subschema = (SearchResponse) ldapConnection.SendRequest(
                new System.DirectoryServices.Protocols.SearchRequest(subschemaDN, "(objectClass=*)", SearchScope.Base, "attributeTypes"));
            var attributeTypes = (string[]) subschema.Entries[0].Attributes["attributeTypes"].GetValues(typeof(string));

            var definition = FindDefinition(attributeTypes, attributeName);
            var ancestor = definition;
            // Trace: given ( x NAME 'cn' SUP name ) and ( y NAME 'name' SYNTAX s{64} ), the first
            // pass finds 'name' and copies s into cn's definition, which ends the loop. It also
            // stops when an ancestor cannot be found or has no SUP left, and Syntax then stays
            // null.
            while (definition != null && definition.Syntax == null && ancestor != null && ancestor.Sup != null)
            {
                ancestor = FindDefinition(attributeTypes, ancestor.Sup);
                definition.Syntax = ancestor == null ? null : ancestor.Syntax;
            }
            return definition;
        }

        private static AttributeTypeDefinition FindDefinition(IEnumerable<string> attributeTypes, string nameOrOid)
        {
            // The substring test is only a cheap prefilter: 'cn' also hits values that merely
            // contain those letters, Parse returns null for them, and the first value that really
            // names the attribute wins, in schema order.
            return attributeTypes
                .Where(value => value.IndexOf(nameOrOid, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(value => Parse(value, nameOrOid))
                .FirstOrDefault(definition => definition != null);
        }

        private static AttributeTypeDefinition Parse(string attributeType, string nameOrOid)
        {
            // ( x NAME ( 'cn' 'commonName' ) SUP name ) gives the tokens (, x, NAME, (, 'cn',
            // 'commonName', ), SUP, name, ); a quoted string stays one token even with spaces
            // inside.
            var tokens = DefinitionToken.Matches(attributeType).Cast<Match>().Select(match => match.Value).ToList();
            var names = new List<string>();
            var definition = new AttributeTypeDefinition();

            // Starting at 2 skips the opening parenthesis and the OID. Keyword arguments are
            // consumed through ++i, and the tokens of other keywords (DESC, EQUALITY and so on)
            // fall through the switch unmatched.
            for (var i = 2; i < tokens.Count; i++)
            {
                switch (tokens[i])
                {
                    case "NAME":
                        if (tokens[++i] == "(")
                            while (tokens[++i] != ")") names.Add(tokens[i].Trim('\''));
                        else
                            names.Add(tokens[i].Trim('\''));
                        break;
                    case "SUP":
                        definition.Sup = tokens[++i].Trim('\'');
                        break;
                    case "SYNTAX":
                        // Drops a length bound, so s{64} becomes s.
                        definition.Syntax = tokens[++i].Trim('\'').Split('{')[0];
                        break;
                    case "SINGLE-VALUE":
                        definition.IsSingleValued = true;
                        break;
                }
            }

            // Matching ignores case but keeps the schema's spelling: asking for CN yields the name
            // cn.
            definition.Name = names.FirstOrDefault(name => string.Equals(name, nameOrOid, StringComparison.OrdinalIgnoreCase));
            // A SUP given as an OID matches tokens[1] exactly, case included; the definition then
            // takes its first name, or the OID when it has none.
            if (definition.Name == null && tokens.Count > 1 && tokens[1] == nameOrOid)
                definition.Name = names.FirstOrDefault() ?? nameOrOid;
            // Null makes FindDefinition move on to the next candidate.
            return definition.Name == null ? null : definition;
        }

        private class AttributeTypeDefinition
        {
            public string Name;
            public string Sup;
            public string Syntax;
            public bool IsSingleValued;
        }
    }
}
