/*
 * Checks at design time that the attribute list of the data search request agrees with the
 * component's first output. Validate first rejects any attribute named more than once. It then
 * requires the output to have exactly as many columns as there are attributes, with every column
 * name appearing among them. Each check reads the request afresh from the properties manager and
 * reports failure by throwing, so the first problem found stops the remaining checks.
 */
using System;
using System.Linq;
using LDAPETL.DesignTime.CustomPropertiesConfiguration;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace LDAPETL.DesignTime.Validation
{
    public class ColumnValidator
    {
        private readonly IDTSComponentMetaData100 ldapDataFlowSourceDesignTimeNative;
        private readonly ILDAPSourceCustomPropertiesManager ldapSourceComponentCustomPropertiesManager;

        public ColumnValidator(IDTSComponentMetaData100 ldapDataFlowSourceDesignTimeNative, ILDAPSourceCustomPropertiesManager ldapSourceComponentCustomPropertiesManager)
        {
            this.ldapDataFlowSourceDesignTimeNative = ldapDataFlowSourceDesignTimeNative;
            this.ldapSourceComponentCustomPropertiesManager = ldapSourceComponentCustomPropertiesManager;
        }

        public void Validate()
        {
            IsListOfAttributesToLoadUnique();
            DoesEachSuppliedActiveDirectoryAttributeHasOutputColumn();
        }

        private void IsListOfAttributesToLoadUnique()
        {
            // Grouping is by exact string value, so names differing only in case are not treated
            // as duplicates.
            var attributesToLoad = ldapSourceComponentCustomPropertiesManager.GetDataSearchRequest().Attributes.Cast<string>().ToList();

            // For attributes a, b, a, c, c, c the result is c (3) then a (2); only the first, most
            // repeated entry is named in the message.
            var duplicateAttributes = attributesToLoad.GroupBy(x => x).Select(g => new { g, count = g.Count() })
                                  .Where(e => e.count > 1)
                                  .OrderByDescending(e => e.count)
                                  .Select(e => new { e.g.Key, e.count }).ToList();

           if(duplicateAttributes.Any())
           {
               throw new Exception(string.Format("Duplicate value was detected in the AttributesToLoad property{0} ", duplicateAttributes[0].Key));
           }
        }

        private void DoesEachSuppliedActiveDirectoryAttributeHasOutputColumn()
        {
            IDTSOutput100 output = ldapDataFlowSourceDesignTimeNative.OutputCollection[0];
            // The count check runs first; with equal counts and no duplicates, finding every
            // column name among the attributes means the two sets match one to one.
            DoesNumberOfAttributesToLoadMatchTheNumberOfOutputColumns(output);
            DoAttributesToLoadNamesMatchOutputColumnNames(output);
        }

        private void DoesNumberOfAttributesToLoadMatchTheNumberOfOutputColumns(IDTSOutput100 output)
        {
           int numberOfOutputColumns = output.OutputColumnCollection.Count;
           int numberOfAttributesToLoad = ldapSourceComponentCustomPropertiesManager.GetDataSearchRequest().Attributes.Count;
           if( numberOfAttributesToLoad!= numberOfOutputColumns)
           {
               throw new MissingOutputColumnException("The number of Active Directory Attributes does not match the number of output columns");
           }
        }

        private void DoAttributesToLoadNamesMatchOutputColumnNames(IDTSOutput100 output)
        {
            // Example: attributes cn, mail and columns cn, sn pass the count check (2 = 2), then
            // sn is not found and "Missing column:sn" is thrown.
            foreach (IDTSOutputColumn100 dtsOutputColumn100 in output.OutputColumnCollection)
            {
                // StringCollection.Contains compares case-sensitively, and the request is fetched
                // again for every column.
                if (!ldapSourceComponentCustomPropertiesManager.GetDataSearchRequest().Attributes.Contains(dtsOutputColumn100.Name))
                {
                    throw new MissingOutputColumnException("Missing column:" + dtsOutputColumn100.Name);
                }
            }
        }
    }
}
