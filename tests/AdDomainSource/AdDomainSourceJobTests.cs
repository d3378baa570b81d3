/*
 * Runs the Active Directory source component end to end through a ComponentHost against the
 * directory shared by the "Directory" collection. NewHost builds one settings dictionary that
 * points every connection property at that directory, lays the caller's "Name=Value" overrides
 * over it, and sets each value on a new host. The rule tests in this folder reuse NewHost,
 * Attributes and Column. Each test follows the host's order of calls: set the properties,
 * validate, and only then reinitialize or run. The output columns that Column and the row indexes
 * rely on exist only after validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActiveDirectoryETL;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using SsisHost;
using Xunit;

namespace Tests.AdDomainSource
{
    /// <summary>
    /// The "Active Directory Domain Source" added to a data flow, set up, validated and run, through the component as the host drives it.
    /// </summary>
    [Collection("Directory")]
    public class AdDomainSourceJobTests
    {
        /// <summary>
        /// The component type the host instantiates; the LDAP source tests load a different type
        /// under the same host.
        /// </summary>
        internal const string TypeName = "ActiveDirectoryETL.ActiveDirectoryDataFlowSource";
        /// <summary>
        /// The order matters: the column test expects this sequence, and the run test reads cells
        /// by position (objectGUID 0, distinguishedName 1, sAMAccountName 3, member 4, pwdLastSet
        /// 5, whenCreated 6).
        /// </summary>
        internal const string Attributes = "objectGUID,distinguishedName,objectCategory,sAMAccountName,member,pwdLastSet,whenCreated";
        /// <summary>
        /// xUnit injects this through the "Directory" collection, so every test class in that
        /// collection talks to the same directory instance.
        /// </summary>
        private readonly DirectoryFixture directory;

        public AdDomainSourceJobTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>The component set up against the test directory; "Name=Value" overrides replace its settings.</summary>
        internal static ComponentHost NewHost(DirectoryFixture directory, params string[] overrides)
        {
            // ForestName and DomainName both get the same "host:port" text, so the forest and
            // domain look-ups reach the one test server.
            var server = directory.Host + ":" + directory.Port;
            // A PageSize of 2 splits the six matching entries into three pages, so the run tests
            // exercise paging rather than a single response.
            var settings = new Dictionary<string, string>
            {
                { "ForestName", server }, { "DomainName", server }, { "BaseDN", directory.BaseDN },
                { "UseTaskSecurityContext", "false" }, { "ConnectionAccountName", directory.AdminDN },
                { "ConnectionAccountPassword", directory.AdminPassword },
                { "SearchFilter", "(|(objectClass=user)(objectClass=group))" }, { "AttributesToLoad", Attributes }, { "PageSize", "2" }
            };
            // Each override is split at its first '=' only, so a value such as
            // "BaseDN=OU=Nowhere,DC=example,DC=com" keeps its inner '=' signs. "DomainName=" sets
            // an empty string, and the indexer replaces a default instead of adding a duplicate
            // key.
            foreach (var setting in overrides)
                settings[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            var host = new ComponentHost(TypeName);
            foreach (var setting in settings) host.SetProperty(setting.Key, setting.Value);
            return host;
        }

        /// <summary>
        /// Reads from the single output the component creates, by column name. It is only
        /// meaningful after validation has built the columns.
        /// </summary>
        internal static IDTSOutputColumn100 Column(ComponentHost host, string name)
        {
            return host.MetaData.OutputCollection[0].OutputColumnCollection[name];
        }

        [Fact]
        public void AddedToADataFlow_ItCreatesItsPropertiesAndOneOutput()
        {
            // The component's identity is read by reflection from its
            // DtsPipelineComponentAttribute, the same place the designer gets its display name,
            // kind and editor type.
            var attribute = (DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(typeof(ActiveDirectoryDataFlowSource), typeof(DtsPipelineComponentAttribute));
            Assert.Equal("Active Directory Domain Source", attribute.DisplayName);
            Assert.Equal(ComponentType.SourceAdapter, attribute.ComponentType);
            Assert.Equal("ADSourceUI.ActiveDirectoryDataflowSourceUI, ADSourceUI", attribute.UITypeName);

            var host = new ComponentHost(TypeName);
            var properties = host.MetaData.CustomPropertyCollection.Cast<IDTSCustomProperty100>().ToList();
            // The full ordered list is compared, so a renamed, added or reordered custom property
            // fails this test.
            Assert.Equal(new[] { "ForestName", "DomainName", "BaseDN", "UseTaskSecurityContext", "ConnectionAccountName", "ConnectionAccountPassword",
                "SearchFilter", "AttributesToLoad", "PageSize", "SortOn", "MaxColumnSpaceAllocation" }, properties.Select(p => p.Name));
            // Only the password is marked for encryption; the account name and everything else
            // stay in clear.
            Assert.Equal(new[] { "ConnectionAccountPassword" }, properties.Where(p => p.EncryptionRequired).Select(p => p.Name));
            Assert.Single(host.MetaData.OutputCollection.Cast<IDTSOutput100>());
            // Creating the component must not raise any FireError, even before any property is
            // set.
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void Validate_AsksForNewMetadataFirstThenPasses()
        {
            var host = NewHost(directory);

            // On fresh properties the output has no columns yet, so design-time validation asks
            // for new metadata without reporting an error. The host's own Validate then reaches
            // VS_ISVALID on the same component.
            Assert.Equal(DTSValidationStatus.VS_NEEDSNEWMETADATA, host.DesignTime.Validate());
            Assert.Empty(host.Errors);
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void ReinitializeMetaData_TypesTheColumnsFromTheSchemaAndResetsChangedTypes()
        {
            var host = NewHost(directory);
            host.Validate();

            // Each column is rendered as "name type length", so one sequence checks names, order,
            // SSIS types and widths together.
            var columns = host.MetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>()
                .Select(c => c.Name + " " + c.DataType + " " + c.Length);
            Assert.Equal(new[]
            {
                "objectGUID DT_GUID 0", "distinguishedName DT_WSTR 300", "objectCategory DT_WSTR 300", "sAMAccountName DT_WSTR 256",
                "member DT_WSTR 300", "pwdLastSet DT_DBTIMESTAMP 0", "whenCreated DT_DBTIMESTAMP 0"
            }, columns);

            // Columns still matching AttributesToLoad are kept and get their schema types back
            // (the component refuses type changes, so a stale type is set on the metadata).
            var lineageID = Column(host, "pwdLastSet").LineageID;
            // The stale type is set directly on the metadata, bypassing the component, to simulate
            // a column whose type no longer matches the schema.
            Column(host, "pwdLastSet").SetDataTypeProperties(DataType.DT_WSTR, 20, 0, 0, 0);
            host.DesignTime.ReinitializeMetaData();
            Assert.Equal(DataType.DT_DBTIMESTAMP, Column(host, "pwdLastSet").DataType);
            // The column keeps its LineageID, so downstream references to it survive the
            // reinitialization.
            Assert.Equal(lineageID, Column(host, "pwdLastSet").LineageID);
            Assert.Empty(host.Errors);
        }

        /// <summary>Signed in with the admin account, and with the task's own (here anonymous) identity.</summary>
        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void Run_ReadsEveryPageIntoTheBufferAsTheColumnsTypes(string useTaskSecurityContext)
        {
            // The theory runs once signed in with the admin account and once with the task's own
            // identity; validation must pass either way before Run.
            var host = NewHost(directory, "UseTaskSecurityContext=" + useTaskSecurityContext);
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());

            // The host's collected errors become the failure message, so a failed run shows why.
            Assert.True(host.Run(), string.Join("; ", host.Errors));

            // 6 entries (3 pages of 2), plus one row per member value: Staff has 3, Admins 1.
            Assert.Equal(10, host.Rows.Count);
            // The buffer is marked end-of-rowset after the last page is read.
            Assert.True(host.Buffers[0].EndOfRowset);
            // Index 3 is sAMAccountName. Calling Equals on the literal keeps rows with a null cell
            // (the member value rows) from throwing.
            var alice = host.Rows.Single(row => "alice".Equals(row[3]));
            Assert.Equal(new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), alice[0]);
            // dave's objectGUID bytes (00 to 0F) also read as UTF-8 text.
            Assert.Equal(new Guid("03020100-0504-0706-0809-0a0b0c0d0e0f"), host.Rows.First(row => "dave".Equals(row[3]))[0]);
            // Strings come through unchanged, while dates arrive as DateTime values in columns 5
            // and 6.
            Assert.Equal("CN=Alice Adams,CN=Users,DC=example,DC=com", alice[1]);
            Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 0), alice[5]);
            Assert.Equal(new DateTime(2023, 3, 1, 8, 0, 0), alice[6]);
            // Rows with a null member are the entries' own rows. Counting their distinct
            // objectGUIDs gives 6, one per entry, which leaves 10 − 6 = 4 member value rows.
            Assert.Equal(6, host.Rows.Where(row => row[4] == null).Select(row => row[0]).Distinct().Count());
        }

        /// <summary>objectSid over users and groups: one DT_WSTR 65 column holding each SID as text, S-1-5-32-544's too.</summary>
        [Fact]
        public void Run_ReadsObjectSidAsText()
        {
            var host = NewHost(directory, "AttributesToLoad=objectGUID,sAMAccountName,objectSid");
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            // objectSid maps to a 65-wide DT_WSTR column rather than a binary one, so each SID is
            // delivered as text.
            Assert.Equal(DataType.DT_WSTR, Column(host, "objectSid").DataType);
            Assert.Equal(65, Column(host, "objectSid").Length);

            Assert.True(host.Run(), string.Join("; ", host.Errors));

            // The test is keyed by sAMAccountName (column 1). ToDictionary would throw on a
            // repeated name, so this also shows each account yields a single row here.
            var sids = host.Rows.ToDictionary(row => (string) row[1], row => row[2]);
            Assert.Equal("S-1-5-21-1004336348-1177238915-682003330-1104", sids["alice"]);
            Assert.Equal("S-1-5-32-544", sids["admins"]);
        }

        /// <summary>A multi-valued date (alice's dSCorePropagationData): a row per value, as DateTime, keyed by her objectGUID.</summary>
        [Fact]
        public void Run_ReadsEachValueOfAMultiValuedDate()
        {
            // The filter is narrowed to one entry so that every row belongs to it; only
            // dSCorePropagationData is multi-valued in this attribute list.
            var host = NewHost(directory, "SearchFilter=(sAMAccountName=alice)", "AttributesToLoad=objectGUID,sAMAccountName,dSCorePropagationData");
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Validate());
            Assert.Equal(DataType.DT_DBTIMESTAMP, Column(host, "dSCorePropagationData").DataType);

            Assert.True(host.Run(), string.Join("; ", host.Errors));

            // Every row, including the value rows, carries the entry's objectGUID as its key.
            Assert.All(host.Rows, row => Assert.Equal(new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), row[0]));
            // Value rows have a null sAMAccountName. Their dates keep the directory's order, and
            // the last value is the earliest date a DateTime can hold for that field.
            Assert.Equal(new object[] { new DateTime(2023, 3, 1, 8, 0, 0), new DateTime(1601, 1, 1) },
                host.Rows.Where(row => row[1] == null).Select(row => row[2]));
        }
    }
}
