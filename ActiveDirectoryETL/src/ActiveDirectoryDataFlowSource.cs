/*
 * An SSIS source component whose design-time and run-time entry points each build fresh helpers
 * over ComponentMetaData, so the saved custom properties are the only state carried between calls.
 * ProvideComponentProperties declares the properties and a single output. Validate and
 * ReinitializeMetaData keep that output's columns in line with AttributesToLoad and the directory
 * schema. At run time PreExecute must come before PrimeOutput. PreExecute computes the per-column
 * information kept in runTimeColumnsInfo, and PrimeOutput queries the domain, packages the results
 * into a DataTable and hands both to PrimeOutputManager. Every method assumes the one output at
 * index 0.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ActiveDirectoryETL.DesignTime.ColumnConfiguration;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using ActiveDirectoryETL.DesignTime.Validation;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data;
using ActiveDirectoryETL.LDAPQueryResultPackagers.ActiveDirectory;
using ActiveDirectoryETL.RunTime;
using LDAPETL.DesignTime.CustomPropertiesConfiguration;
using LDAPETL.DesignTime.Validation;
using LDAPETL.RunTime;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace ActiveDirectoryETL
{
    /// <summary>
    /// The "Active Directory Domain Source": reads the entries of a domain through a paged query and
    /// hands them to the data flow, one row per entry plus one row per value of each multi-valued
    /// attribute.
    /// </summary>
    [DtsPipelineComponent(DisplayName = "Active Directory Domain Source",
        ComponentType = ComponentType.SourceAdapter,
        UITypeName = "ADSourceUI.ActiveDirectoryDataflowSourceUI, ADSourceUI")]
    public class ActiveDirectoryDataFlowSource : PipelineComponent
    {
        /// <summary>
        /// Null until PreExecute assigns it; PrimeOutput passes it on unchecked, so it relies on
        /// PreExecute having run in the same execution.
        /// </summary>
        private Dictionary<string, RunTimeColumnInfo> runTimeColumnsInfo;

        /// <summary>
        /// The properties CustomPropertiesManager reads and writes; descriptions and defaults as in
        /// LDAPETL's CustomProperties where the names match.
        /// </summary>
        private static readonly CustomPropertyInfo[] CustomProperties =
        {
            new CustomPropertyInfo("ForestName", "Specify name of the Active Directory Forest", string.Empty, false, false),
            new CustomPropertyInfo("DomainName", "Specify name of the Active Directory Domain", string.Empty, false, false),
            new CustomPropertyInfo("BaseDN", "Specify Base of the LDAP Search, (ex. cn=Users,ou=fabrikam,dc=com)", string.Empty, false, false),
            new CustomPropertyInfo("UseTaskSecurityContext", "Specify whether the component should utilize the security context of the task", true, false, false),
            new CustomPropertyInfo("ConnectionAccountName", "Specify Active Directory Connection Account", string.Empty, false, false),
            new CustomPropertyInfo("ConnectionAccountPassword", "Specify password for the connection account", string.Empty, true, false),
            new CustomPropertyInfo("SearchFilter", "Specify LDAP Search Filter", @"(&(!(objectClass=computer))(|(objectClass=user)(objectClass=group)))", false, false),
            new CustomPropertyInfo("AttributesToLoad", "Specify AD attributes to load, use ',' to provide multiple attributes. Note: objectSID is mandatory attribute",
                new[] { "distinguishedName", "objectCategory", "objectGUID", "sAMAccountName", "displayName", "member" }, false, true),
            new CustomPropertyInfo("PageSize", "Specify Active Directory Query Page size", 1000, false, false),
            new CustomPropertyInfo("SortOn", "Specify LDAP Query Sort On Attribute", "objectGUID", false, false),
            new CustomPropertyInfo("MaxColumnSpaceAllocation", "Specify the maximum space SSIS will allocate to columns to hold string values coming from AD", 300, false, false)
        };

        public override void ProvideComponentProperties()
        {
            // Clearing first means a repeated call, such as a reset of the component, starts from
            // nothing instead of adding a second output and a second set of properties.
            RemoveAllInputsOutputsAndCustomProperties();
            new CustomPropertiesFactory(ComponentMetaData, CustomProperties).AddCustomProperties();

            // The only output; ReinitializeMetaData reads OutputCollection[0] and PrimeOutput
            // writes buffers[0], so any further output would be left unfilled.
            ComponentMetaData.OutputCollection.New().Name = "Active Directory Domain Source Output";
        }

        /// <summary>
        /// Errors other than missing columns are reported by ValidationOrchestrator through FireError.
        /// </summary>
        [System.CLSCompliant(false)]
        public override DTSValidationStatus Validate()
        {
            // ValidationOrchestrator reports missing output columns by throwing
            // MissingOutputColumnException; answering VS_NEEDSNEWMETADATA lets the designer call
            // ReinitializeMetaData to rebuild them instead of failing validation.
            try
            {
                new ValidationOrchestrator(ComponentMetaData, new CustomPropertiesManager(ComponentMetaData)).ValidateComponent();
            }
            catch (MissingOutputColumnException)
            {
                return DTSValidationStatus.VS_NEEDSNEWMETADATA;
            }

            // Reached only when the orchestrator returned normally; the base class then applies
            // the standard pipeline checks.
            return base.Validate();
        }

        /// <summary>
        /// Columns that still match AttributesToLoad one to one keep their place and get their types
        /// back from the schema; otherwise the columns are built anew.
        /// </summary>
        public override void ReinitializeMetaData()
        {
            var customPropertiesManager = new CustomPropertiesManager(ComponentMetaData);
            var columnManager = new ColumnManagerDesignTime(ComponentMetaData, customPropertiesManager);
            var outputColumns = ComponentMetaData.OutputCollection[0].OutputColumnCollection;
            var columnNames = outputColumns.Cast<IDTSOutputColumn100>().Select(column => column.Name).ToList();
            var attributesToLoad = customPropertiesManager.GetAttributesToLoadPropertyValue();

            // Order is ignored: columns b, a, c against attributes a, b, c pass both tests and
            // keep their columns, while adding or dropping an attribute changes the count and
            // forces a rebuild.
            if (columnNames.Count == attributesToLoad.Count && attributesToLoad.All(columnNames.Contains))
            {
                columnManager.ResetColumnPropertiesBasedOnActiveDirectorySchema();
                return;
            }

            // Removing first keeps old columns from surviving next to the rebuilt ones.
            outputColumns.RemoveAll();
            columnManager.CreateOutputColumnsBasedOnActiveDirectorySchema();
        }

        public override void PreExecute()
        {
            // Built once per execution, when the buffer manager is available, and reused by
            // PrimeOutput rather than recomputed there.
            runTimeColumnsInfo = new ColumnManagerRunTime(ComponentMetaData, BufferManager,
                new CustomPropertiesManager(ComponentMetaData)).GenerateColumnsInfo();
        }

        [System.CLSCompliant(false)]
        public override void PrimeOutput(int outputs, int[] outputIDs, PipelineBuffer[] buffers)
        {
            var customPropertiesManager = new CustomPropertiesManager(ComponentMetaData);
            var queryParametersFactory = new QueryParametersFactory(customPropertiesManager);
            // The entries come from the data parameters (domain, base DN, filter, attributes, page
            // size), while the packager gets a directory context built from the schema parameters,
            // which name the forest; both follow the same security-context setting.
            var searchResults = ActiveDirectoryDataQuery.PagedSearch(queryParametersFactory.GetDataQueryParameters());
            DataTable results = new ActiveDirectoryDomainQuerySearchResultPackager(searchResults,
                customPropertiesManager.GetAttributesToLoadPropertyValue(),
                queryParametersFactory.GetSchemaQueryParameters().BuildDirectoryContext()).PackageSearchResultsIntoDataTable();

            // All rows go into the first buffer, matching the single output declared in
            // ProvideComponentProperties.
            new PrimeOutputManager(results, buffers[0], runTimeColumnsInfo).SendResultsIntoBuffer();
            // Tells downstream components that no more rows will come, so the data flow can
            // complete; it has to follow the last row sent.
            buffers[0].SetEndOfRowset();
        }
    }
}
