/*
 * Fills the Active Directory source editor form from the component's stored custom properties,
 * read through the form's CustomPropertiesManager. PopulateFormWithDataFromCustomProperties runs
 * one small private step per control. Each step reads one getter and writes one control, so no
 * step depends on another having run first. PropertiesValueApplier writes these same controls back
 * to the same properties, so the two classes mirror each other.
 */
using System.Globalization;
using System.Windows.Forms;

namespace ADSourceUI
{
    internal class PropertiesValueLoader
    {
        private readonly ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm;

        public PropertiesValueLoader(ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm)
        {
            this.activeDirectoryDataflowSourceUIForm = activeDirectoryDataflowSourceUIForm;
        }

        /// <summary>
        /// Every call overwrites the text boxes and rebuilds the attribute list, so any unsaved
        /// edits on the form are replaced by the stored values.
        /// </summary>
        public void PopulateFormWithDataFromCustomProperties()
        {
            PopulateForestTextBoxFromForestNameCustomProperty();
            PopulateDomainTextBoxFromDomainNameCustomProperty();
            PopulateBaseDNTextBoxFromBaseDNCustomProperty();
            PopulateAccountTextBoxFromConnectionAccountNameCustomProperty();
            PopulatePasswordTextBoxFromConnectionAccountPasswordCustomProperty();
            PopulateAttributeListCheckBoxWithAttributesToLoadValues();
            PopulateSearchFilterTextBoxFromSearchFilterCustomProperty();
            PopulatePageSizeTextBoxFromPageSizeCustomProperty();
            PopulateUseTaskSecurityContextChkBoxFromCustomProperty();
        }

        /// <summary>
        /// Clearing first keeps repeated loads from adding duplicate entries. Afterwards the list
        /// holds exactly the stored attributes, all ticked, so applying straight away writes the
        /// same list back. An empty stored list leaves the box empty.
        /// </summary>
        private void PopulateAttributeListCheckBoxWithAttributesToLoadValues()
        {
            activeDirectoryDataflowSourceUIForm.ChkListAttributes.Items.Clear();

            var attributesToLoadAsList = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetAttributesToLoadPropertyValue();

            foreach (string attribute in attributesToLoadAsList)
            {
                activeDirectoryDataflowSourceUIForm.ChkListAttributes.Items.Add(attribute, CheckState.Checked);
            }
        }
        
        private void PopulateSearchFilterTextBoxFromSearchFilterCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtSearchFilter.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetSearchFilterPropertyValue();
        }

        private void PopulateForestTextBoxFromForestNameCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtForest.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetForestNamePropertyValue();
        }

        private void PopulateDomainTextBoxFromDomainNameCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtDomain.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetDomainNamePropertyValue();
        }

        private void PopulateBaseDNTextBoxFromBaseDNCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtBaseDN.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetBaseDNPropertyValue();
        }

        private void PopulateAccountTextBoxFromConnectionAccountNameCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtAccount.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetConnectionAccountNamePropertyValue();
        }

        private void PopulatePasswordTextBoxFromConnectionAccountPasswordCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtPassword.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetConnectionAccountPasswordPropertyValue();
        }

        /// <summary>
        /// Formatted with the invariant culture so the text does not depend on the machine's
        /// regional settings.
        /// </summary>
        private void PopulatePageSizeTextBoxFromPageSizeCustomProperty()
        {
            activeDirectoryDataflowSourceUIForm.TxtPageSize.Text = activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetPageSizePropertyValue().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only ticks the box when the property is true. When it is false, nothing is changed and
        /// the checkbox keeps whatever state it already had.
        /// </summary>
        private void PopulateUseTaskSecurityContextChkBoxFromCustomProperty()
        {
            if (activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.GetUseTaskSecurityContextPropertyValue())
            {
                activeDirectoryDataflowSourceUIForm.ChkBoxUseTaskSecurityContext.CheckState = CheckState.Checked;
            }
        }

    }
}
