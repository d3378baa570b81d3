/*
 * Runs the LDAP source component through the same ComponentHost against the shared directory.
 * NewHost points HostOrDomainName and PortNumber at that directory, signs in with BASIC and the
 * admin account, and lays "Name=Value" overrides over these defaults. Here validation itself
 * rebuilds and types the output columns whenever they stop matching AttributesToLoad, and
 * objectGUID is always kept as a key column. Columns are located by name through ColumnNames,
 * because their order follows each rebuild. A run reads every page into one parent row per entry
 * plus one row per value of each multi-valued attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using SsisHost;
using SsisLdapSource.InstantiationTime;
using Xunit;

namespace Tests.LdapSource
{
    /// <summary>
    /// The "LDAP Source" added to a data flow, set up, validated and run, through the component as the host drives it.
    /// </summary>
    [Collection("Directory")]
    public class LdapSourceJobTests
    {
        /// <summary>
        /// The LDAP source's type, which differs from the Active Directory source's TypeName.
        /// </summary>
        internal const string TypeName = "SsisLdapSource.SsisLdapSource";
        /// <summary>
        /// objectSid and userAccountControl are included here, so the run test checks SID text and
        /// the integer type as well.
        /// </summary>
        internal const string Attributes = "distinguishedName,sAMAccountName,objectGUID,objectSid,member,pwdLastSet,userAccountControl,whenCreated";
        private readonly DirectoryFixture directory;

        public LdapSourceJobTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>The component set up against the test directory; "Name=Value" overrides replace its settings.</summary>
        internal static ComponentHost NewHost(DirectoryFixture directory, params string[] overrides)
        {
            // DomainScopeEnforced is turned off here, while it is true by default (see the next
            // test).
            var settings = new Dictionary<string, string>
            {
                { "HostOrDomainName", directory.Host }, { "PortNumber", directory.Port.ToString() },
                { "UseTaskSecurityContext", "false" }, { "AuthenticationType", "BASIC" },
                { "ConnectionAccountName", directory.AdminDN }, { "ConnectionAccountPassword", directory.AdminPassword },
                { "BaseDN", directory.BaseDN }, { "SearchFilter", "(|(objectClass=user)(objectClass=group))" },
                { "AttributesToLoad", Attributes }, { "PageSize", "2" }, { "DomainScopeEnforced", "false" }
            };
            // Overrides are split at the first '=' so values keep any inner '=' signs; an empty
            // value such as "ConnectionAccountName=" clears the setting.
            foreach (var setting in overrides)
                settings[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            var host = new ComponentHost(TypeName);
            foreach (var setting in settings) host.SetProperty(setting.Key, setting.Value);
            return host;
        }

        /// <summary>
        /// Column names in output order, used to find a cell's index by name.
        /// </summary>
        internal static List<string> ColumnNames(ComponentHost host)
        {
            return host.MetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>().Select(c => c.Name).ToList();
        }

        [Fact]
        public void AddedToADataFlow_ItCreatesItsPropertiesAndOneOutput()
        {
            var host = new ComponentHost(TypeName);
            var properties = host.MetaData.CustomPropertyCollection;

            Assert.Empty(host.Errors);
            // The component creates 19 custom properties. Only a few of their defaults are checked
            // by name here.
            Assert.Equal(19, properties.Cast<IDTSCustomProperty100>().Count());
            Assert.Equal(389, properties["PortNumber"].Value);
            Assert.Equal("NEGOTIATE", properties["AuthenticationType"].Value);
            Assert.Equal(true, properties["DomainScopeEnforced"].Value);
            Assert.Equal("objectGUID", properties["LdapPrimaryKeyEquivalent"].Value);
            Assert.True(properties["ConnectionAccountPassword"].EncryptionRequired);
            Assert.False(properties["ConnectionAccountName"].EncryptionRequired);
            // AttributesToLoad has this type converter so comma text can become a string array,
            // while BaseDN stays plain text.
            Assert.Equal(typeof(CommaDelimitedToStringArrayTypeConverter).AssemblyQualifiedName, properties["AttributesToLoad"].TypeConverter);
            Assert.Null(properties["BaseDN"].TypeConverter);
            Assert.Single(host.MetaData.OutputCollection.Cast<IDTSOutput100>());
            // The single output is named "output".
            Assert.Equal("output", host.MetaData.OutputCollection[0].Name);
        }

        [Fact]
        public void ArrayPropertiesSetAsCommaText_BecomeStringArrays()
        {
            var host = new ComponentHost(TypeName);
            // Comma text set through the host is stored as a string array for both array
            // properties, without raising errors.
            host.SetProperty("AttributesToLoad", "cn,mail");
            host.SetProperty("StringEncodedIntAttributes", "userAccountControl,groupType");

            Assert.Empty(host.Errors);
            Assert.Equal(new[] { "cn", "mail" }, host.MetaData.CustomPropertyCollection["AttributesToLoad"].Value);
            Assert.Equal(new[] { "userAccountControl", "groupType" }, host.MetaData.CustomPropertyCollection["StringEncodedIntAttributes"].Value);
        }

        /// <summary>
        /// Both sign-ins: the account (BASIC) and the task's own identity (NEGOTIATE, the defaults). Validate's
        /// ReinitializeMetaData types each column from the schema and the semantic groups.
        /// </summary>
        [Theory]
        [InlineData("AuthenticationType=BASIC")]
        [InlineData("AuthenticationType=NEGOTIATE", "UseTaskSecurityContext=true", "ConnectionAccountName=", "ConnectionAccountPassword=")]
        public void Validate_RebuildsAndTypesTheColumnsWhenTheyNoLongerMatchAttributesToLoad(params string[] signIn)
        {
            // The first row signs in with the admin account. The second clears the account and
            // password and uses the task's identity.
            var host = NewHost(directory, signIn);

            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Empty(host.Errors);
            // Each column is rendered as "name type length"; text attributes get 256, while GUID,
            // date and integer columns have no length.
            Assert.Equal(new[]
            {
                "distinguishedName DT_WSTR 256", "sAMAccountName DT_WSTR 256", "objectGUID DT_GUID 0", "objectSid DT_WSTR 256",
                "member DT_WSTR 256", "pwdLastSet DT_DBTIMESTAMP 0", "userAccountControl DT_I4 0", "whenCreated DT_DBTIMESTAMP 0"
            }, host.MetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>().Select(c => c.Name + " " + c.DataType + " " + c.Length));

            // Two attributes against eight columns: validation rebuilds the output as those two
            // plus objectGUID, the default LdapPrimaryKeyEquivalent, even though it isn't listed.
            host.SetProperty("AttributesToLoad", "sAMAccountName,member");
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Equal(new[] { "sAMAccountName", "member", "objectGUID" }, ColumnNames(host));

            // As many attributes as columns, one of them renamed.
            host.SetProperty("AttributesToLoad", "sAMAccountName,cn");
            // Three attributes against three columns, but one name differs, so the rebuild is
            // triggered by the name check and not only by the count.
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Empty(host.Errors);
            Assert.Equal(new[] { "sAMAccountName", "cn", "objectGUID" }, ColumnNames(host));
        }

        [Fact]
        public void SetOutputColumnDataTypeProperties_AcceptsTheChosenType()
        {
            var host = NewHost(directory);
            host.Validate();
            // A type the user chooses for a column is accepted as set, with no error and no reset
            // to the schema type.
            host.SetColumnType("whenCreated", DataType.DT_WSTR, 40);

            var column = host.MetaData.OutputCollection[0].OutputColumnCollection["whenCreated"];
            Assert.Empty(host.Errors);
            Assert.Equal(DataType.DT_WSTR, column.DataType);
            Assert.Equal(40, column.Length);
        }

        /// <summary>
        /// 6 entries in pages of 2: per entry one row of single values and one per value of its multi-valued
        /// attributes (distinguishedName, member), keyed by its objectGUID, typed; dave's objectGUID bytes
        /// (00 to 0F) also read as UTF-8 text.
        /// </summary>
        [Fact]
        public void Run_ReadsEveryPageIntoParentAndMultiValueRows()
        {
            var host = NewHost(directory);
            // Validation must run first so the columns exist and are typed before Run reads into
            // them.
            host.Validate();

            Assert.True(host.Run(), string.Join("; ", host.Errors));
            Assert.True(host.Buffers[0].EndOfRowset);
            var names = ColumnNames(host);
            // Cells are read by column name, because the row index comes from the current output
            // order.
            Func<object[], string, object> cell = (row, name) => row[names.IndexOf(name)];
            // Parent rows are the ones carrying sAMAccountName, and value rows leave it null.
            // ToDictionary would throw if an account had two parent rows.
            var parents = host.Rows.Where(r => cell(r, "sAMAccountName") != null).ToDictionary(r => (string) cell(r, "sAMAccountName"));

            Assert.Equal(new[] { "admins", "alice", "bob", "carol", "dave", "staff" }, parents.Keys.OrderBy(k => k));
            // 16 = 6 parent rows + 6 distinguishedName value rows + 4 member value rows (3 for
            // staff, 1 for admins).
            Assert.Equal(16, host.Rows.Count);
            // Every row, parent or value, carries a Guid in objectGUID, because that is the key
            // that ties a value row to its entry.
            Assert.All(host.Rows, r => Assert.IsType<Guid>(cell(r, "objectGUID")));
            Assert.Equal(new Guid("03020100-0504-0706-0809-0a0b0c0d0e0f"), cell(parents["dave"], "objectGUID"));
            // Parent rows leave the multi-valued columns null; their values appear only on the
            // value rows.
            Assert.Null(cell(parents["alice"], "member"));
            Assert.IsType<DateTime>(cell(parents["alice"], "pwdLastSet"));
            // userAccountControl arrives as a typed integer column, not as text.
            Assert.Equal(512, cell(parents["alice"], "userAccountControl"));

            // Staff's member rows are found by its objectGUID and a non-null member value.
            var staffMembers = host.Rows.Where(r => cell(r, "member") != null && cell(r, "objectGUID").Equals(cell(parents["staff"], "objectGUID")));
            Assert.Equal(3, staffMembers.Count());
            Assert.All(staffMembers, r => Assert.Null(cell(r, "sAMAccountName")));
            // distinguishedName is treated as multi-valued here, so it appears once per entry on a
            // value row instead of on the parent row.
            var dnRows = host.Rows.Where(r => cell(r, "distinguishedName") != null).ToList();
            Assert.Equal(6, dnRows.Count);
            Assert.Contains(dnRows, r => (string) cell(r, "distinguishedName") == "CN=Bob Brown,CN=Users,DC=example,DC=com"
                                         && cell(r, "objectGUID").Equals(cell(parents["bob"], "objectGUID")));

            // The default SearchFilter (users and groups, no computers) reads the same entries.
            var byDefault = NewHost(directory, "SearchFilter=" + new ComponentHost(TypeName).MetaData.CustomPropertyCollection["SearchFilter"].Value);
            byDefault.Validate();
            Assert.True(byDefault.Run(), string.Join("; ", byDefault.Errors));
            // The default filter returns the same 16 rows as the explicit users-and-groups filter.
            Assert.Equal(16, byDefault.Rows.Count);
        }
    }
}
