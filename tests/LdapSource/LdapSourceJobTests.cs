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
    /// Jobs A1-A6 of the "LDAP Source", through the component as the host drives it.
    /// </summary>
    [Collection("Directory")]
    public class LdapSourceJobTests
    {
        internal const string TypeName = "SsisLdapSource.SsisLdapSource";
        internal const string Attributes = "distinguishedName,sAMAccountName,objectGUID,objectSid,member,pwdLastSet,userAccountControl,whenCreated";
        private readonly DirectoryFixture directory;

        public LdapSourceJobTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>The component set up with issue 3's input; "Name=Value" overrides replace its settings.</summary>
        internal static ComponentHost NewHost(DirectoryFixture directory, params string[] overrides)
        {
            var settings = new Dictionary<string, string>
            {
                { "HostOrDomainName", directory.Host }, { "PortNumber", directory.Port.ToString() },
                { "UseTaskSecurityContext", "false" }, { "AuthenticationType", "BASIC" },
                { "ConnectionAccountName", directory.AdminDN }, { "ConnectionAccountPassword", directory.AdminPassword },
                { "BaseDN", directory.BaseDN }, { "SearchFilter", "(|(objectClass=user)(objectClass=group))" },
                { "AttributesToLoad", Attributes }, { "PageSize", "2" }, { "DomainScopeEnforced", "false" }
            };
            foreach (var setting in overrides)
                settings[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            var host = new ComponentHost(TypeName);
            foreach (var setting in settings) host.SetProperty(setting.Key, setting.Value);
            return host;
        }

        internal static List<string> ColumnNames(ComponentHost host)
        {
            return host.MetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>().Select(c => c.Name).ToList();
        }

        [Fact]
        public void A1_AddedToADataFlow_ItCreatesItsPropertiesAndOneOutput()
        {
            var host = new ComponentHost(TypeName);
            var properties = host.MetaData.CustomPropertyCollection;

            Assert.Empty(host.Errors);
            Assert.Equal(19, properties.Count);
            Assert.Equal(389, properties["PortNumber"].Value);
            Assert.Equal("NEGOTIATE", properties["AuthenticationType"].Value);
            Assert.Equal(true, properties["DomainScopeEnforced"].Value);
            Assert.Equal("objectGUID", properties["LdapPrimaryKeyEquivalent"].Value);
            Assert.True(properties["ConnectionAccountPassword"].EncryptionRequired);
            Assert.False(properties["ConnectionAccountName"].EncryptionRequired);
            Assert.Equal(typeof(CommaDelimitedToStringArrayTypeConverter).AssemblyQualifiedName, properties["AttributesToLoad"].TypeConverter);
            Assert.Null(properties["BaseDN"].TypeConverter);
            Assert.Equal(1, host.MetaData.OutputCollection.Count);
            Assert.Equal("output", host.MetaData.OutputCollection[0].Name);
        }

        [Fact]
        public void A2_ArrayPropertiesSetAsCommaText_BecomeStringArrays()
        {
            var host = new ComponentHost(TypeName);
            host.SetProperty("AttributesToLoad", "cn,mail");
            host.SetProperty("StringEncodedIntAttributes", "userAccountControl,groupType");

            Assert.Empty(host.Errors);
            Assert.Equal(new[] { "cn", "mail" }, host.MetaData.CustomPropertyCollection["AttributesToLoad"].Value);
            Assert.Equal(new[] { "userAccountControl", "groupType" }, host.MetaData.CustomPropertyCollection["StringEncodedIntAttributes"].Value);
        }

        /// <summary>Both sign-ins: the account (BASIC) and the task's own identity (NEGOTIATE, the defaults).</summary>
        [Theory]
        [InlineData("AuthenticationType=BASIC")]
        [InlineData("AuthenticationType=NEGOTIATE", "UseTaskSecurityContext=true", "ConnectionAccountName=", "ConnectionAccountPassword=")]
        public void A3_Validate_RebuildsTheColumnsWhenTheyNoLongerMatchAttributesToLoad(params string[] signIn)
        {
            var host = NewHost(directory, signIn);

            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Empty(host.Errors);
            Assert.Equal(Attributes.Split(','), ColumnNames(host));

            host.SetProperty("AttributesToLoad", "sAMAccountName,member");
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Equal(new[] { "sAMAccountName", "member", "objectGUID" }, ColumnNames(host));
        }

        [Fact]
        public void A4_ReinitializeMetaData_TypesEachColumnFromTheSchemaAndTheGroups()
        {
            var host = NewHost(directory);
            host.DesignTime.ReinitializeMetaData();

            var types = host.MetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>()
                .ToDictionary(c => c.Name, c => c.DataType + ":" + c.Length);
            Assert.Equal("DT_WSTR:256", types["distinguishedName"]);
            Assert.Equal("DT_WSTR:256", types["sAMAccountName"]);
            Assert.Equal("DT_GUID:0", types["objectGUID"]);
            Assert.Equal("DT_WSTR:256", types["objectSid"]);
            Assert.Equal("DT_WSTR:256", types["member"]);
            Assert.Equal("DT_DBTIMESTAMP:0", types["pwdLastSet"]);
            Assert.Equal("DT_I4:0", types["userAccountControl"]);
            Assert.Equal("DT_DBTIMESTAMP:0", types["whenCreated"]);
        }

        [Fact]
        public void A5_SetOutputColumnDataTypeProperties_AcceptsTheChosenType()
        {
            var host = NewHost(directory);
            host.Validate();
            host.SetColumnType("whenCreated", DataType.DT_WSTR, 40);

            var column = host.MetaData.OutputCollection[0].OutputColumnCollection["whenCreated"];
            Assert.Empty(host.Errors);
            Assert.Equal(DataType.DT_WSTR, column.DataType);
            Assert.Equal(40, column.Length);
        }

        /// <summary>
        /// 6 entries in pages of 2: per entry one row of single values and one per value of its multi-valued
        /// attributes (distinguishedName, member), keyed by its objectGUID; decoded values and NULLs.
        /// </summary>
        [Fact]
        public void A6_Run_ReadsEveryPageIntoParentAndMultiValueRows()
        {
            var host = NewHost(directory);
            host.Validate();

            Assert.True(host.Run(), string.Join("; ", host.Errors));
            Assert.True(host.Buffers[0].EndOfRowset);
            var names = ColumnNames(host);
            Func<object[], string, object> cell = (row, name) => row[names.IndexOf(name)];
            var parents = host.Rows.Where(r => cell(r, "sAMAccountName") != null).ToDictionary(r => (string) cell(r, "sAMAccountName"));

            Assert.Equal(new[] { "admins", "alice", "bob", "carol", "dave", "staff" }, parents.Keys.OrderBy(k => k));
            Assert.Equal(16, host.Rows.Count);
            Assert.All(host.Rows, r => Assert.IsType<Guid>(cell(r, "objectGUID")));
            Assert.Null(cell(parents["alice"], "member"));
            Assert.Null(cell(parents["alice"], "distinguishedName"));
            Assert.Null(cell(parents["staff"], "pwdLastSet"));
            Assert.Equal(new DateTime(1601, 1, 1), cell(parents["bob"], "pwdLastSet"));
            Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 0), cell(parents["alice"], "pwdLastSet"));
            Assert.Equal(new DateTime(2023, 3, 1, 8, 0, 0), cell(parents["alice"], "whenCreated"));
            Assert.Equal(512, cell(parents["alice"], "userAccountControl"));
            Assert.Equal("S-1-5-21-1004336348-1177238915-682003330-1104", cell(parents["alice"], "objectSid"));

            var staffMembers = host.Rows.Where(r => cell(r, "member") != null && cell(r, "objectGUID").Equals(cell(parents["staff"], "objectGUID")));
            Assert.Equal(3, staffMembers.Count());
            Assert.All(staffMembers, r => Assert.Null(cell(r, "sAMAccountName")));
            var dnRows = host.Rows.Where(r => cell(r, "distinguishedName") != null).ToList();
            Assert.Equal(6, dnRows.Count);
            Assert.Contains(dnRows, r => (string) cell(r, "distinguishedName") == "CN=Bob Brown,CN=Users,DC=example,DC=com"
                                         && cell(r, "objectGUID").Equals(cell(parents["bob"], "objectGUID")));
        }
    }
}
