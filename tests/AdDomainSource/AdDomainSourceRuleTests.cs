/*
 * Tests the component's inner pieces directly instead of through the host: attribute typing and
 * value translation, the packager's rows, paging limits and the validators. Queries sets up a host
 * with NewHost and wraps its metadata in a CustomPropertiesManager and QueryParametersFactory, so
 * the query parameters come from the same properties the component reads. Schema parameters build
 * the directory context that the attribute factory and the packager need. Data parameters feed the
 * paged and preview searches. The validation tests go back through the host's design-time
 * Validate, or call ColumnValidator on metadata that validation has already built.
 */
using System;
using System.Data;
using System.Linq;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using ActiveDirectoryETL.DesignTime.Validation;
using ActiveDirectoryETL.LDAPAttributes.ActiveDirectory;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data;
using ActiveDirectoryETL.LDAPQueryResultPackagers.ActiveDirectory;
using LDAPETL.DesignTime.Validation;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using SsisHost;
using Xunit;

namespace Tests.AdDomainSource
{
    /// <summary>
    /// The rules the "Active Directory Domain Source" rests on: attribute typing and translation, the packager's rows, the
    /// validators' order and checks, paging and preview limits.
    /// </summary>
    [Collection("Directory")]
    public class AdDomainSourceRuleTests
    {
        /// <summary>
        /// Shared through the "Directory" collection, the same as in the job tests.
        /// </summary>
        private readonly DirectoryFixture directory;

        public AdDomainSourceRuleTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Overrides have the NewHost form ("Name=Value"). A new host is made on every call, so no
        /// state carries over between calls.
        /// </summary>
        private QueryParametersFactory Queries(params string[] overrides)
        {
            return new QueryParametersFactory(new CustomPropertiesManager(AdDomainSourceJobTests.NewHost(directory, overrides).MetaData));
        }

        [Theory]
        [InlineData("sAMAccountName", "StringTypeAttribute", "DT_WSTR", 256, false)]
        [InlineData("member", "StringTypeAttribute", "DT_WSTR", 300, true)]
        [InlineData("objectGUID", "ObjectGUIDAttribute", "DT_GUID", 0, false)]
        [InlineData("objectSid", "ObjectSIDAttribute", "DT_WSTR", 65, false)]
        [InlineData("whenCreated", "GenerilizedTimeTypeAttribute", "DT_DBTIMESTAMP", 0, false)]
        [InlineData("accountExpires", "IntegerEncodedTimeValueAttribute", "DT_DBTIMESTAMP", 0, false)]
        [InlineData("groupType", "Int32TypeAttribute", "DT_I4", 0, false)]
        [InlineData("nTSecurityDescriptor", "NTSecurityDescriptor", "DT_NTEXT", 0, false)]
        public void AttributeFactory_TypesEachSchemaSyntax(string name, string attributeClass, string ssisType, int maxLength, bool multiValue)
        {
            // Every syntax is resolved against the live schema through the directory context. The
            // test checks the class the factory picks plus its SSIS type, width and multi-value
            // flag.
            var attribute = new ActiveDirectoryAttributeFactory(Queries().GetSchemaQueryParameters().BuildDirectoryContext(), 300).CreateAttribute(name);

            // The chosen class is compared by its simple type name, so renaming a translator class
            // breaks this row.
            Assert.Equal(attributeClass, attribute.GetType().Name);
            Assert.Equal(ssisType, attribute.SSISTypeEquivalent.ToString());
            Assert.Equal(maxLength, attribute.MaxLength);
            Assert.Equal(multiValue, attribute.IsMultiValue);
        }

        /// <summary>A syntax without a translator is refused with the component's message; a name the schema lacks fails its look-up.</summary>
        [Fact]
        public void AttributeFactory_RefusesWhatItCannotTranslate()
        {
            // Built without the width argument used in the previous test; these checks don't
            // depend on it.
            var factory = new ActiveDirectoryAttributeFactory(Queries().GetSchemaQueryParameters().BuildDirectoryContext());

            // objectClass exists in the schema, but its syntax has no translator, so the factory
            // throws its own exception type.
            var error = Record.Exception(() => factory.CreateAttribute("objectClass"));

            Assert.IsType<UnknownActiveDirectoryAttributeTypeException>(error);
            Assert.Equal("Component encountered unknown Active Directory attribute type:Oid", error.Message);
            // An attribute missing from the schema fails during the look-up itself; only that some
            // exception occurs is checked, not its type or text.
            Assert.NotNull(Record.Exception(() => factory.CreateAttribute("noSuchAttribute")));
        }

        /// <summary>Values arrive as the directory's text or bytes.</summary>
        [Theory]
        [InlineData("filetime", "133497846000000000", "2024-01-15 09:30:00")]
        [InlineData("filetime", "0", "9999-12-31 23:59:59")]
        [InlineData("generalized", "20230301080000.0Z", "2023-03-01 08:00:00")]
        [InlineData("int", "-2147483646", "-2147483646")]
        [InlineData("int64", "9223372036854775806", "9223372036854775806")]
        [InlineData("sid", "AQUAAAAAAAUVAAAA3PTcO4M9K0aCi6YoUAQAAA==", "S-1-5-21-1004336348-1177238915-682003330-1104")]
        [InlineData("guid", "4AQlP4lP0xGaDAMF6CwzAQ==", "3f2504e0-4f89-11d3-9a0c-0305e82c3301")]
        public void Attributes_TranslateDirectoryValuesIntoTheirColumnsType(string kind, string value, string expected)
        {
            ADAttribute attribute;
            // Numbers and times arrive as the directory's text. The sid and guid rows decode their
            // Base64 into the byte arrays the directory returns for those attributes.
            object raw = value;
            switch (kind)
            {
                // Each attribute is built directly from a name and syntax, without a schema
                // look-up, so this test needs no directory connection.
                case "filetime": attribute = new IntegerEncodedTimeValueAttribute("pwdLastSet", "INT64", false); break;
                case "generalized": attribute = new GenerilizedTimeTypeAttribute("whenCreated", "GENERALIZEDTIME", false); break;
                case "int": attribute = new Int32TypeAttribute("groupType", "INT", false); break;
                case "int64": attribute = new Int64TypeAttribute("uSNChanged", "INT64", false); break;
                case "sid": attribute = new ObjectSIDAttribute(); raw = Convert.FromBase64String(value); break;
                default: attribute = new ObjectGUIDAttribute(); raw = Convert.FromBase64String(value); break;
            }

            // A zero time value does not become the start of the FILETIME range; it translates to
            // the largest timestamp, as the second row expects.
            var translated = attribute.TranslateValueFromActiveDirectoryFormat(raw);

            // The translated value must be exactly the attribute's DotNetTypeEquivalent.
            // ComponentHost.Format then renders it as text so rows of different types compare the
            // same way.
            Assert.IsType(attribute.DotNetTypeEquivalent, translated);
            Assert.Equal(expected, ComponentHost.Format(translated));
        }

        /// <summary>A row per entry of its single values, then a row per member value keyed by the entry's identifiers.</summary>
        [Fact]
        public void Packager_AddsARowPerMultiValueCarryingTheEntrysIdentifiers()
        {
            // The filter matches only the Staff group: one entry with three member values.
            var queries = Queries("SearchFilter=(cn=Staff)");
            // PagedSearch collects every page of the data query before the packager runs.
            var pages = ActiveDirectoryDataQuery.PagedSearch(queries.GetDataQueryParameters());

            // The packager gets the raw pages, the attribute names to keep and a directory context
            // for typing each column.
            var table = new ActiveDirectoryDomainQuerySearchResultPackager(pages, AdDomainSourceJobTests.Attributes.Split(',').ToList(),
                queries.GetSchemaQueryParameters().BuildDirectoryContext()).PackageSearchResultsIntoDataTable();

            // Single-valued attributes come first, in AttributesToLoad order, and the multi-valued
            // member column is moved to the end.
            Assert.Equal(new[] { "objectGUID", "distinguishedName", "objectCategory", "sAMAccountName", "pwdLastSet", "whenCreated", "member" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // 4 rows: the entry's own row plus one row for each of its 3 member values.
            Assert.Equal(4, table.Rows.Count);
            var entry = table.Rows[0];
            Assert.Equal("staff", entry["sAMAccountName"]);
            // The entry's own row leaves member empty, because member values only appear on the
            // value rows.
            Assert.Equal(DBNull.Value, entry["member"]);
            // Each value row repeats the identifying columns (objectGUID, distinguishedName,
            // objectCategory) and leaves the others, such as sAMAccountName, as DBNull.
            foreach (var valueRow in table.Rows.Cast<DataRow>().Skip(1))
            {
                Assert.Equal(entry["objectGUID"], valueRow["objectGUID"]);
                Assert.Equal("CN=Staff,CN=Users,DC=example,DC=com", valueRow["distinguishedName"]);
                Assert.Equal("CN=Group,CN=Schema,CN=Configuration,DC=example,DC=com", valueRow["objectCategory"]);
                Assert.Equal(DBNull.Value, valueRow["sAMAccountName"]);
            }
            // The three value rows hold three different members, so no value is repeated or
            // dropped.
            Assert.Equal(3, table.Rows.Cast<DataRow>().Select(row => row["member"]).Where(v => v != DBNull.Value).Distinct().Count());
        }

        /// <summary>A preview stops once it holds the limit, up to a page over it (page size 2, 6 entries).</summary>
        [Theory]
        [InlineData(1, 1, 1)]
        [InlineData(3, 2, 4)]
        public void Query_PagesToThePreviewLimit(int limit, int pageCount, int entryCount)
        {
            // With page size 2: limit 3 takes a first page of 2 entries (under 3), then a second
            // page that brings the total to 4, and stops there. Limit 1 yields a single page
            // holding a single entry.
            var pages = ActiveDirectoryDataQuery.PreviewSearch(Queries().GetDataQueryParameters(), limit);

            Assert.Equal(pageCount, pages.Count);
            Assert.Equal(entryCount, pages.Sum(page => page.Count));
        }

        /// <summary>
        /// Each harmless mistake is reported once, with its own message (a wrong password with the
        /// directory's), through FireError; the first failing check (properties, then forest, domain
        /// and query) stops the later ones.
        /// </summary>
        [Theory]
        [InlineData("ObjectGUID was not included in the list of attributes to load.", "AttributesToLoad=member,sAMAccountName", "BaseDN=OU=Nowhere,DC=example,DC=com")]
        [InlineData("Some attributes you specified in the AttributesToLoad property were not located in the Directory:noSuchAttribute ", "AttributesToLoad=objectGUID,noSuchAttribute")]
        [InlineData("The supplied SearchBaseDN location was not found in the directory:OU=Nowhere,DC=example,DC=com\n", "BaseDN=OU=Nowhere,DC=example,DC=com")]
        [InlineData(null, "ConnectionAccountPassword=wrong")]
        [InlineData("The LDAP server is unavailable:System.DirectoryServices.Protocols.LdapDirectoryIdentifier", "DomainName=")]
        public void Validate_ReportsEachMistakeWithItsOwnMessage(string message, params string[] overrides)
        {
            // The first row has two faults at once (no objectGUID and a BaseDN that does not
            // exist). Only the properties message is reported, which shows that the property check
            // runs first and stops the rest.
            var host = AdDomainSourceJobTests.NewHost(directory, overrides);

            host.DesignTime.Validate();

            // Exactly one error per case. A wrong password passes null because its text comes from
            // the directory, so only the count is checked.
            var error = Assert.Single(host.Errors);
            if (message != null) Assert.Equal(message, error);
        }

        /// <summary>After ReinitializeMetaData, a changed AttributesToLoad no longer matches the columns.</summary>
        [Theory]
        [InlineData("objectGUID,distinguishedName,objectCategory,sAMAccountName,member,pwdLastSet", true, "The number of Active Directory Attributes does not match the number of output columns")]
        [InlineData("objectGUID,distinguishedName,objectCategory,sAMAccountName,member,pwdLastSet,mail", true, "Missing column:whenCreated")]
        [InlineData("objectGUID,distinguishedName,objectCategory,sAMAccountName,member,pwdLastSet,pwdLastSet", false, "Duplicate value was detected in the AttributesToLoad propertypwdLastSet ")]
        public void ColumnValidator_ChecksCountNamesAndDuplicates(string attributesToLoad, bool missingColumn, string message)
        {
            // Validating first builds columns for the default seven attributes. Changing the
            // property afterwards without revalidating leaves the columns and AttributesToLoad out
            // of step.
            var host = AdDomainSourceJobTests.NewHost(directory);
            Assert.True(host.Validate() == DTSValidationStatus.VS_ISVALID, string.Join("; ", host.Errors));
            host.SetProperty("AttributesToLoad", attributesToLoad);

            // ColumnValidator is called directly so its exception can be inspected. Six attributes
            // against seven columns fails the count check, swapping whenCreated for mail fails the
            // name check, and a repeated pwdLastSet fails the duplicate check.
            var error = Record.Exception(() => new ColumnValidator(host.MetaData, new CustomPropertiesManager(host.MetaData)).Validate());

            Assert.Equal(missingColumn, error is MissingOutputColumnException);
            // Every row expects an exception; the messages are compared exactly, including their
            // missing or trailing spaces.
            Assert.Equal(message, error.Message);
        }
    }
}
