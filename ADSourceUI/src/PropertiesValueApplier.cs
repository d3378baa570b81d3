/*
 * Copies the current contents of the Active Directory source editor form back into the component's
 * custom properties, through the form's CustomPropertiesManager. Each text box value is handed
 * over as its raw string, the ticked attribute list as a string array, and the security-context
 * checkbox as a bool.
 */
using System.Linq;

namespace ADSourceUI
{
    internal class PropertiesValueApplier
    {
        private readonly ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm;

        public PropertiesValueApplier(ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm)
        {
            this.activeDirectoryDataflowSourceUIForm = activeDirectoryDataflowSourceUIForm;
        }

        /// <summary>
        /// Calls one setter per control. Page size is passed as the text typed in the box, not as a
        /// number, so this method does no parsing of it.
        /// </summary>
        public void ApplyFormValuesToComponent()
        {
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetForestNamePropertyValue(activeDirectoryDataflowSourceUIForm.TxtForest.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetDomainNamePropertyValue(activeDirectoryDataflowSourceUIForm.TxtDomain.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetBaseDNPropertyValue(activeDirectoryDataflowSourceUIForm.TxtBaseDN.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetConnectionAccountNamePropertyValue(activeDirectoryDataflowSourceUIForm.TxtAccount.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetConnectionAccountPasswordPropertyValue(activeDirectoryDataflowSourceUIForm.TxtPassword.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetSearchFilterPropertyValue(activeDirectoryDataflowSourceUIForm.TxtSearchFilter.Text);
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetAttributesToLoadPropertyValue(GetSelectedSchemaAttributes());
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetPageSizePropertyValue(activeDirectoryDataflowSourceUIForm.TxtPageSize.Text);
            // Only Checked maps to true; both Unchecked and Indeterminate store false.
            activeDirectoryDataflowSourceUIForm.CustomPropertiesManager.SetUseTaskSecurityContextPropertyValue(activeDirectoryDataflowSourceUIForm.ChkBoxUseTaskSecurityContext.CheckState == System.Windows.Forms.CheckState.Checked);
        }

        /// <summary>
        /// Returns only ticked entries, in list order, as their ToString text. Attributes shown but
        /// left unticked are dropped from the stored list, and with nothing ticked the array is
        /// empty.
        /// </summary>
        private string[] GetSelectedSchemaAttributes()
        {
            return activeDirectoryDataflowSourceUIForm.ChkListAttributes.CheckedItems.Cast<object>().Select(itemChecked => itemChecked.ToString()).ToArray();
        }
    }
}
