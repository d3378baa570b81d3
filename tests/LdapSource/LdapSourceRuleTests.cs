/*
 * Checks the rules beneath the LDAP source component without running a full data flow: value
 * decoders, the syntax-to-type tables, schema look-ups, the paged search request, how one entry
 * becomes table rows, Validate's error messages, the comma-list converter and the range directive
 * stripper. Pure table and decoder checks run on their own. The schema, paging and row tests reach
 * the shared test directory, either through a raw connection or through a host built by
 * LdapSourceJobTests.NewHost from "Name=value" settings. Component settings reach the request and
 * connection classes through the component cast to their properties interfaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.Protocols;
using System.Linq;
using DirectoryServicesProtocolsExtensions.LdapConnection;
using DirectoryServicesProtocolsExtensions.LdapConnection.MetaData;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;
using DirectoryServicesProtocolsExtensions.SearchRequest;
using DirectoryServicesProtocolsExtensions.SearchResult;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using SsisLdapSource.InstantiationTime;
using Xunit;

namespace Tests.LdapSource
{
    /// <summary>
    /// The rules the "LDAP Source" rests on: decoders, type tables, schema look-up, paged request, row shapes,
    /// Validate's messages, the comma-list converter and range retrieval's directive.
    /// </summary>
    [Collection("Directory")]
    public class LdapSourceRuleTests
    {
        /// <summary>
        /// Shared directory fixture injected by xUnit's "Directory" collection, so every class in
        /// that collection reuses one directory and its tests do not run in parallel with each
        /// other.
        /// </summary>
        private readonly DirectoryFixture directory;

        public LdapSourceRuleTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Zero and Int64.MaxValue are sentinels that map to the 1601 epoch and to the last
        /// representable second. The third row is an ordinary date that later tests reuse as raw
        /// input.
        /// </summary>
        [Theory]
        [InlineData("0", "1601-01-01 00:00:00")]
        [InlineData("9223372036854775807", "9999-12-31 23:59:59")]
        [InlineData("133497846000000000", "2024-01-15 09:30:00")]
        public void Int64EncodedTime_SentinelsAndDates(string value, string expected)
        {
            Assert.Equal(expected, ((DateTime) LdapValueDecoder.DecodeInt64EncodedTimeValue(value)).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        [Fact]
        public void Decoders_FormatsAndRefusals()
        {
            // Null passes through as null. A boxed long is refused rather than read, so the
            // decoder accepts only string input. Non-numeric text is also refused.
            Assert.Null(LdapValueDecoder.DecodeInt64EncodedTimeValue(null));
            Assert.Throws<ArgumentException>(() => LdapValueDecoder.DecodeInt64EncodedTimeValue(5L));
            Assert.Throws<ArgumentException>(() => LdapValueDecoder.DecodeInt64EncodedTimeValue("never"));
            // Both generalized-time decoders must give the same DateTime for a Z-suffixed value.
            // DateTime equality compares ticks only, so a difference in Kind would not fail this
            // check.
            Assert.Equal(new DateTime(2005, 11, 26, 1, 22, 13), LdapValueDecoder.DecodeGeneralizedTime("20051126012213.0Z"));
            Assert.Equal(new DateTime(2005, 11, 26, 1, 22, 13), LdapValueDecoder.DecodeUtcGeneralizedTime("20051126012213.0Z"));
            Assert.Equal(66048, LdapValueDecoder.DecodeStringEncodedInt("66048"));
            Assert.Throws<ArgumentException>(() => LdapValueDecoder.DecodeStringEncodedInt("x"));
            var guid = Guid.NewGuid();
            // The round trip through ToByteArray requires the decoder to use the same byte order
            // as the Guid(byte[]) constructor.
            Assert.Equal(guid, LdapValueDecoder.DecodeObjectGUIDValue(guid.ToByteArray()));
            var sid = new byte[] { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 32, 2, 0, 0 };
            // The decoder must render the binary identifier in its "S-" string form.
            Assert.Equal("S-1-5-32-544", LdapValueDecoder.DecodeObjectSidValue(sid));
        }

        [Theory]
        [InlineData("1.3.6.1.4.1.1466.115.121.1.15", "String")]
        [InlineData("1.3.6.1.4.1.1466.115.121.1.7", "Boolean")]
        [InlineData("1.3.6.1.4.1.1466.115.121.1.40", "Byte[]")]
        public void RawTypeTable(string syntax, string typeName)
        {
            // Only the type's Name is compared, so the test depends on the mapper returning
            // framework types such as System.String.
            Assert.Equal(typeName, LdapTypeToRowDotNetTypeMapper.GetRawDotNetType(syntax).Name);
        }

        [Fact]
        public void RawTypeTable_RefusesAnUnlistedSyntax()
        {
            // Assert.Throws demands the exact type, so the mapper must throw a plain Exception for
            // an unlisted syntax, not a subclass.
            Assert.Throws<Exception>(() => LdapTypeToRowDotNetTypeMapper.GetRawDotNetType("1.3.6.1.4.1.1466.115.121.1.5"));
        }

        /// <summary>Names (any case) before syntaxes; no match means no semantic meaning.</summary>
        [Theory]
        [InlineData("PWDLASTSET", "1.2.840.113556.1.4.906", "DateTime", "2024-01-15 09:30:00")]
        [InlineData("objectGUID", "1.3.6.1.4.1.1466.115.121.1.24", "Guid", null)]
        [InlineData("objectSid", "1.3.6.1.4.1.1466.115.121.1.40", "SecurityIdentifier", null)]
        [InlineData("whenCreated", "1.3.6.1.4.1.1466.115.121.1.24", "DateTime", "2023-03-01 08:00:00")]
        [InlineData("someTime", "1.3.6.1.4.1.1466.115.121.1.53", "DateTime", "2023-03-01 08:00:00")]
        [InlineData("cn", "1.3.6.1.4.1.1466.115.121.1.15", null, null)]
        public void SemanticMapperTables(string name, string syntax, string typeName, string decoded)
        {
            // A row expects a semantic meaning exactly when it names a type. PWDLASTSET matching
            // in upper case proves names are compared without regard to case.
            Assert.Equal(typeName != null, LdapToDotNetSemanticMapper.DoesAttributeValueHasDifferentSemanticMeaning(name, syntax));
            if (typeName == null)
            {
                // With no semantic meaning, both the type lookup and the converter lookup must
                // throw a plain Exception rather than return null.
                Assert.Throws<Exception>(() => LdapToDotNetSemanticMapper.GetDotNetSemanticType(name, syntax));
                Assert.Throws<Exception>(() => LdapToDotNetSemanticMapper.GetDotNetSemanticConverter(name, syntax));
                return;
            }
            Assert.Equal(typeName, LdapToDotNetSemanticMapper.GetDotNetSemanticType(name, syntax).Name);
            if (decoded != null)
            {
                // The raw input is chosen by syntax. Rows ending ".906" get the Int64 time string,
                // so PWDLASTSET decodes to 2024-01-15 09:30:00 as in the theory above. Every other
                // DateTime row gets the generalized-time string, which gives 2023-03-01 08:00:00.
                var raw = syntax.EndsWith(".906") ? "133497846000000000" : "20230301080000.0Z";
                Assert.Equal(decoded, ((DateTime) LdapToDotNetSemanticMapper.GetDotNetSemanticConverter(name, syntax)(raw)).ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>member has no SYNTAX of its own (SUP distinguishedName); names match in any case; an unknown name gives null.</summary>
        [Fact]
        public void Schema_FollowsSupAndAnswersNullForAMissingName()
        {
            // Opens a raw connection straight to the fixture's host and port, bypassing the
            // component's connection factory.
            using (var connection = new LdapConnection(new LdapDirectoryIdentifier(directory.Host, directory.Port)))
            {
                var factory = new LdapMetaMapFactory(new LdapMetaMapFactoryInitializationValues());
                // member's type must come through its SUP chain, since the attribute itself
                // carries no SYNTAX.
                var member = Schema.GetAttributeMetaData(connection, "member", factory);
                Assert.Equal(typeof(string), member.RawDotNetTypeEquivalent);
                Assert.True(member.IsMultiValued);
                // Asked in upper case, the lookup still answers with the schema's own display
                // name.
                var account = Schema.GetAttributeMetaData(connection, "SAMACCOUNTNAME", factory);
                Assert.Equal("sAMAccountName", account.LdapDisplayName);
                Assert.False(account.IsMultiValued);
                Assert.Null(Schema.GetAttributeMetaData(connection, "noSuchAttribute", factory));
                // The overload without a factory must also answer null for an unknown name.
                Assert.Null(Schema.GetAttributeMetaData(connection, "noSuchAttribute"));
                Assert.Equal("DC=example,DC=com", Schema.GetDefaultNamingContextDN(connection));

                // Column order follows the requested attribute order. Column types come from the
                // semantic mapping: objectGUID becomes Guid, whenCreated becomes DateTime and cn
                // becomes string.
                var table = ResultToSql.BuildDataTableToHoldResults(new SearchRequest(directory.BaseDN, "(cn=*)", SearchScope.Base, "objectGUID", "whenCreated", "cn"), connection);
                Assert.Equal(new[] { typeof(Guid), typeof(DateTime), typeof(string) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            }
        }

        [Theory]
        [InlineData("PageSize=0", typeof(ArgumentOutOfRangeException))]
        [InlineData("BaseDN=", typeof(ArgumentNullException))]
        public void PagedSearchRequest_RefusesNoPageSizeOrNoBaseDN(string setting, Type refusal)
        {
            var host = LdapSourceJobTests.NewHost(directory, setting);
            // NewHost writes the single setting into the component. PageSize=0 and an empty BaseDN
            // must each throw their own exception type from the constructor.
            Assert.Throws(refusal, () => new PagedSearchRequest((ILdapSearchRequestPropertiesContainer) host.Component));
        }

        /// <summary>Run again, a request reads every page again from the first.</summary>
        [Fact]
        public void PagedSearchRequest_EachExecuteReadsEveryPage()
        {
            var host = LdapSourceJobTests.NewHost(directory, "AttributesToLoad=sAMAccountName");
            using (var connection = new LdapConnectionFactory((ILdapConnectionPropertiesContainer) host.Component).Create())
            {
                var request = new PagedSearchRequest((ILdapSearchRequestPropertiesContainer) host.Component);
                // The same request object runs twice. Equal counts of six entries show that
                // nothing left over from the first run cuts the second one short.
                Assert.Equal(6, request.Execute(connection).Sum(page => page.Count));
                Assert.Equal(6, request.Execute(connection).Sum(page => page.Count));
            }
        }

        [Fact]
        public void PagedSearchRequest_AddsTheAskedControlsAndNeedsItsPageControl()
        {
            var host = LdapSourceJobTests.NewHost(directory, "IncludeObjectOwnerInfo=true", "DomainScopeEnforced=true");
            var request = new PagedSearchRequest((ILdapSearchRequestPropertiesContainer) host.Component);
            // Requested controls come first and the page control last. That order is what lets the
            // RemoveAt(2) below take away exactly the page control.
            Assert.Equal(new[] { "SecurityDescriptorFlagControl", "SearchOptionsControl", "PageResultRequestControl" },
                request.Controls.Cast<DirectoryControl>().Select(c => c.GetType().Name));

            request.Controls.RemoveAt(2);
            // ToList forces the result to be enumerated, so a throw deferred until iteration still
            // happens inside the lambda. The null connection shows the page-control check runs
            // before the connection is used.
            Assert.Throws<Exception>(() => request.Execute(null).ToList());
        }

        /// <summary>
        /// A group read with only multi-valued attributes gives one row per value and no parent row;
        /// a table without the key column is refused.
        /// </summary>
        [Fact]
        public void SearchResultToDataTable_RowShapes()
        {
            var host = LdapSourceJobTests.NewHost(directory, "AttributesToLoad=member", "LdapPrimaryKeyEquivalent=distinguishedName",
                "SearchFilter=(sAMAccountName=staff)");
            var connection = new LdapConnectionFactory((ILdapConnectionPropertiesContainer) host.Component).Create();
            var factory = new LdapMetaMapFactory(new LdapMetaMapFactoryInitializationValues());
            var request = new PagedSearchRequest((ILdapSearchRequestPropertiesContainer) host.Component);
            // Single() demands that the filter match exactly one entry across all pages.
            var staff = request.Execute(connection).SelectMany(page => page.Cast<SearchResultEntry>()).Single();

            // This overload builds columns through the given factory, so the semantic mapping used
            // here matches the one used by ToDataTable below.
            var table = ResultToSql.BuildDataTableToHoldResults(request, connection, factory);
            staff.ToDataTable(connection, factory, table, "distinguishedName");
            // Four rows in total, three of which carry a member value. Every row carries the
            // group's distinguishedName as its key.
            Assert.Equal(4, table.Rows.Count);
            Assert.Equal(3, table.Rows.Cast<DataRow>().Count(r => r["member"] != DBNull.Value));
            Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal("CN=Staff,CN=Users,DC=example,DC=com", r["distinguishedName"]));

            table.Columns.Remove("distinguishedName");
            // Once the key column is removed from the table, the conversion must throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => staff.ToDataTable(connection, factory, table, "distinguishedName"));
        }

        /// <summary>LDAPETL's copy also reads a binary key as bytes, even bytes that read as UTF-8 (dave's objectGUID).</summary>
        [Fact]
        public void SearchResultToDataTable_LdapEtlCopy_ReadsABinaryKeyAsBytes()
        {
            var host = LdapSourceJobTests.NewHost(directory, "AttributesToLoad=sAMAccountName", "SearchFilter=(sAMAccountName=dave)");
            var connection = new LdapConnectionFactory((ILdapConnectionPropertiesContainer) host.Component).Create();
            // The factory is given an explicit GUID group listing objectGUID, so the key column is
            // typed Guid. The other groups are default-constructed.
            var factory = new LdapMetaMapFactory(new LdapMetaMapFactoryInitializationValues(new GuidEncodedAttributeGroup(new List<string> { "objectGUID" }),
                new SidEncodedAttributeGroup(), new Int64DateTimeEncodedAttributeGroup(), new StringEncodedIntAttributeGroup(), new AttributesWhichMayRequireExpansionGroup()));
            var request = new PagedSearchRequest((ILdapSearchRequestPropertiesContainer) host.Component);
            var dave = request.Execute(connection).SelectMany(page => page.Cast<SearchResultEntry>()).Single();

            var table = ResultToSql.BuildDataTableToHoldResults(request, connection, factory);
            // Called by its full name to select the class under SsisLdapSource instead of the
            // extension method used in the test above.
            SsisLdapSource.DirectoryServicesProtocolsExtensions.SearchResultToDataTable.ToDataTable(dave, connection, factory, table, "objectGUID");
            // The row's key must be a Guid built from the entry's raw bytes, not a string.
            Assert.Equal(new Guid("03020100-0504-0706-0809-0a0b0c0d0e0f"), Assert.Single(table.Rows.Cast<DataRow>())["objectGUID"]);
        }

        /// <summary>Each harmless mistake the code checks for breaks Validate with its own message.</summary>
        [Theory]
        [InlineData("AttributesToLoad=cn,noSuchAttribute,alsoMissing", "could not be found in the Active Directory Schema (noSuchAttribute alsoMissing )")]
        [InlineData("AttributesToLoad=cn,sAMAccountName,cn", "Duplicate value was detected in the AttributesToLoad propertycn")]
        [InlineData("BaseDN=", "SearchBasedDN is a mandatory property")]
        [InlineData("HostOrDomainName=", "HostOrDomainName is a mandatory attribute")]
        [InlineData("ConnectionAccountPassword=", "did not provide ConnectionAccountPassword value")]
        [InlineData("AuthenticationType=KERBEROS", "Unsupported authentication type was provided KERBEROS")]
        [InlineData("ConnectionAccountPassword=wrong", "The supplied credential is invalid.")]
        [InlineData("PortNumber=1", "The LDAP server is unavailable: 127.0.0.1:1")]
        public void Validate_NamesEachMistake(string setting, string message)
        {
            var host = LdapSourceJobTests.NewHost(directory, setting);
            // Each setting must break validation with exactly one error. Assert.Single fails if a
            // setting raises a second message.
            Assert.Equal(DTSValidationStatus.VS_ISBROKEN, host.Validate());
            // Matching is by substring, so each message is a fragment. Spacing such as
            // "alsoMissing )" and "propertycn" must stay exactly as the component formats it.
            Assert.Contains(message, Assert.Single(host.Errors));
        }

        [Fact]
        public void CommaDelimitedConverter_BothWays()
        {
            var converter = new CommaDelimitedToStringArrayTypeConverter();
            Assert.True(converter.CanConvertFrom(typeof(string)));
            // An empty string becomes a one-element array holding an empty string, not an empty
            // array.
            Assert.Equal(new[] { "" }, converter.ConvertFrom(""));
            Assert.Equal("cn,mail", converter.ConvertTo(new[] { "cn", "mail" }, typeof(string)));
            // An empty array converts to an empty string. Converting back then gives the
            // one-element array above, so the round trip does not return the original value.
            Assert.Equal("", converter.ConvertTo(new string[0], typeof(string)));
        }

        /// <summary>The parts of range retrieval that hold without Active Directory.</summary>
        [Theory]
        [InlineData("member;range=0-1499", "member")]
        [InlineData("member;binary", "member;binary")]
        [InlineData(null, null)]
        public void RangeRetrieval_StripsTheDirective(string returned, string expected)
        {
            // Only a ";range=" suffix is removed. Other options such as ";binary" are kept, and
            // null passes through unchanged.
            Assert.Equal(expected, SearchResultParser.StripExpansionDirectiveFromAttributeNameIfPresent(returned));
        }
    }
}
