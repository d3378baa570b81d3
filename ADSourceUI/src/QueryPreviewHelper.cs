/*
 * Runs an Active Directory query built straight from the values currently on the editor form,
 * without first saving them to the component, and returns the results as a DataTable for preview.
 * GeneratePreview builds domain query parameters and a schema DirectoryContext from the form, then
 * runs either a paged or a limited search. It hands the result pages, the ticked attribute list
 * and the schema context to a packager that builds the table.
 */
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Windows.Forms;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Schema;
using ActiveDirectoryETL.LDAPQueryResultPackagers.ActiveDirectory;

namespace ADSourceUI
{
    internal class QueryPreviewHelper
    {
        private readonly ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm;

        public QueryPreviewHelper(ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm)
        {
            this.activeDirectoryDataflowSourceUIForm = activeDirectoryDataflowSourceUIForm;
        }

        /// <summary>
        /// A limitPreviewTo of 0 runs the full paged search; any other value, for example 50, goes
        /// to PreviewSearch with that limit. Both parameter sets are built before either search
        /// runs, so a bad page size fails before any directory call.
        /// </summary>
        public DataTable GeneratePreview(int limitPreviewTo)
        {
            var queryParameters = GenerateDomainQueryParameters();
            DirectoryContext schemaContext = GenerateSchemaQueryParameters().BuildDirectoryContext();

            List<SearchResultEntryCollection> searchResults = limitPreviewTo == 0 ? ActiveDirectoryDataQuery.PagedSearch(queryParameters) : ActiveDirectoryDataQuery.PreviewSearch(queryParameters, limitPreviewTo);

            var resultPackager = new ActiveDirectoryDomainQuerySearchResultPackager(searchResults, GenerateAttributesToLoadList(), schemaContext);

            return resultPackager.PackageSearchResultsIntoDataTable() ;
        }

        /// <summary>
        /// With the task security context ticked, account and password are left out and the shorter
        /// constructor overload is used; otherwise the typed credentials are sent. int.Parse throws
        /// if the page size text is not a whole number.
        /// </summary>
        private ActiveDirectoryDataQueryParameters GenerateDomainQueryParameters()
        {
            if (activeDirectoryDataflowSourceUIForm.ChkBoxUseTaskSecurityContext.CheckState == CheckState.Checked)
            {
                return new ActiveDirectoryDataQueryParameters(activeDirectoryDataflowSourceUIForm.TxtDomain.Text, activeDirectoryDataflowSourceUIForm.TxtBaseDN.Text, GenerateAttributesToLoadList(), activeDirectoryDataflowSourceUIForm.TxtSearchFilter.Text, int.Parse(activeDirectoryDataflowSourceUIForm.TxtPageSize.Text));
            }
            return new ActiveDirectoryDataQueryParameters(activeDirectoryDataflowSourceUIForm.TxtAccount.Text, activeDirectoryDataflowSourceUIForm.TxtPassword.Text, activeDirectoryDataflowSourceUIForm.TxtDomain.Text, activeDirectoryDataflowSourceUIForm.TxtBaseDN.Text, GenerateAttributesToLoadList(), activeDirectoryDataflowSourceUIForm.TxtSearchFilter.Text, int.Parse(activeDirectoryDataflowSourceUIForm.TxtPageSize.Text));
        }

        /// <summary>
        /// Follows the same checkbox rule as the domain parameters, so the schema and data queries
        /// take credentials from the form in the same cases.
        /// </summary>
        private ActiveDirectorySchemaQueryParameters GenerateSchemaQueryParameters()
        {
            if (activeDirectoryDataflowSourceUIForm.ChkBoxUseTaskSecurityContext.CheckState == CheckState.Checked)
            {
                return new ActiveDirectorySchemaQueryParameters(activeDirectoryDataflowSourceUIForm.TxtForest.Text);
            }
            return new ActiveDirectorySchemaQueryParameters(activeDirectoryDataflowSourceUIForm.TxtForest.Text, activeDirectoryDataflowSourceUIForm.TxtAccount.Text, activeDirectoryDataflowSourceUIForm.TxtPassword.Text);
        }

        /// <summary>
        /// Read afresh on each call, so the query parameters and the packager both see the ticked
        /// attributes as they are at that moment.
        /// </summary>
        private List<string> GenerateAttributesToLoadList()
        {
            return activeDirectoryDataflowSourceUIForm.ChkListAttributes.CheckedItems.Cast<object>().Select(attribute => attribute.ToString()).ToList();
        }
    }
}
