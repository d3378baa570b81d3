/*
 * Runs as an SSIS source adapter that reads directory entries over LDAP and writes them as rows to
 * its single output. Its settings live in the component's custom properties and are exposed
 * through read-only properties; the connection factory, the search request and the metadata
 * factory read them by being handed this object. At design time ReinitializeMetaData builds one
 * output column per attribute to load, typed from the directory schema. Validate checks the
 * properties and connectivity, then rebuilds the columns if they no longer match the attribute
 * list. At run time PreExecute maps column names to buffer indexes, and PrimeOutput pages through
 * the search results and copies each entry's rows into the buffer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.Protocols;
using System.Linq;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using DirectoryServicesProtocolsExtensions.LdapConnection;
using DirectoryServicesProtocolsExtensions.LdapConnection.Validation;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;
using DirectoryServicesProtocolsExtensions.SearchRequest;
using DirectoryServicesProtocolsExtensions.SearchResult;
using SsisLdapSource.InstantiationTime;
using LdapConnection = System.DirectoryServices.Protocols.LdapConnection;

namespace SsisLdapSource
{
    [DtsPipelineComponentAttribute(DisplayName = "LDAP Source", ComponentType = ComponentType.SourceAdapter)]
    public class SsisLdapSource : PipelineComponent, ILdapConnectionPropertiesContainer, ILdapSearchRequestPropertiesContainer, ILdapMetaDataPropertiesContainer
    {
                                                                             ///////////////////////////////////////////////////
        private Dictionary<string, int> runTimeColumnsInfo;         // Dictionary pipe column names to their buffer indexes
                                                                             //////////////////////////////////////////////////  

        private const int Precision = 0;                                            
        /// <summary>
        /// These zeros are passed as precision, scale and code page for every column that
        /// CreateColumn builds, whatever its type.
        /// </summary>
        private const int Scale = 0;
        private const int Codepage = 0;
        private const int StringBasedColumnMaxLen = 256;




        /// <summary>
        /// Fills runTimeColumnsInfo, keyed by output column name, with buffer indexes. PrimeOutput
        /// relies on it, so PreExecute must run first. Two columns with the same name would make
        /// ToDictionary throw.
        /// </summary>
        private void GenerateColumnsRunTimeInfo()
        {
            runTimeColumnsInfo = ComponentMetaData.OutputCollection[0].OutputColumnCollection.Cast<IDTSOutputColumn100>().ToDictionary(column => column.Name, GetRunTimeColumnIndex);
        }






        /// <summary>
        /// The index comes from the buffer layout by the column's LineageID, not from its position
        /// in the output column collection, because the two can differ.
        /// </summary>
        private int GetRunTimeColumnIndex(IDTSOutputColumn100 column)   { return BufferManager.FindColumnByLineageID(ComponentMetaData.OutputCollection[0].Buffer, column.LineageID); }








        #region Used at design time to create output columns when user hits "Ok" in the advanced editor, or refreshes the schema
        /// <summary>
        /// Uses the same five attribute groups as PrimeOutput, so design-time column types agree
        /// with the values produced at run time.
        /// </summary>
        private void CreateOutputColumnsBasedOnActiveDirectorySchema()
        {
            var metaDataValues =
                new LdapMetaMapFactoryInitializationValues(
                    GuidEncodedAttributeBinaryAttributes,
                    SidEncodedAttributeBinaryAttributes,
                    Int64EncodedAttributeDateTimeAttributes,
                    StringEncodedIntAttributes,
                    AttributesWhichMayRequireExpansion);

            var metaDataFactory = new LdapMetaMapFactory(metaDataValues);

            // One connection serves every schema lookup and is disposed after the loop. Columns
            // are created in AttributesToLoad order, which includes the identifier attribute
            // appended by that getter.
            using (var connection = LdapConnection)
            foreach (var attributeToLoad in AttributesToLoad)
         CreateColumn(Schema.GetAttributeMetaData(connection, attributeToLoad, metaDataFactory));
        }

        /// <summary>
        /// Adds one output column named after the attribute's LDAP display name. Its type comes
        /// from the semantic .NET type when there is one, otherwise from the raw type.
        /// </summary>
        private void CreateColumn(LdapAttributeMetaMap map)
        {
            // No length is passed, so byte arrays always map to DT_BYTES here, never DT_IMAGE.
            var ssisType
                = DotNetToSSISTypeMapper.SSISTypeEquivalent(map.SemanticDotNetTypeEquivalent
                                                            ?? map.RawDotNetTypeEquivalent);

            var column = ComponentMetaData.OutputCollection[0].OutputColumnCollection.New();
            column.Name = map.LdapDisplayName;
            // Only string types get a length, fixed at 256; all other types get 0. For example, an
            // Int32 attribute becomes DT_I4 with length 0, and an unlisted type becomes DT_WSTR
            // with length 256.
            column.SetDataTypeProperties(ssisType,
                IsColumnStringBased(ssisType) ? StringBasedColumnMaxLen : 0,
                Precision, Scale, Codepage);
        }

        /// <summary>
        /// Of these four types, the mapper only ever returns DT_WSTR, but all four are treated as
        /// needing a length.
        /// </summary>
        private static bool IsColumnStringBased(DataType ssisDataType)
        {
            return ssisDataType == DataType.DT_NTEXT
                || ssisDataType == DataType.DT_WSTR
                || ssisDataType == DataType.DT_TEXT
                || ssisDataType == DataType.DT_STR;
        }
        #endregion





        #region Used by "Validate" to make sure metadata defined in the advanced editor is valid
        /// <summary>
        /// Uniqueness is checked first because it throws. The column check that follows may rebuild
        /// the output columns instead of failing.
        /// </summary>
        private void ValidateColumns()
        {
            IsListOfAttributesToLoadUnique();
            DoesEachSuppliedActiveDirectoryAttributeHasOutputColumn();
        }

        private void IsListOfAttributesToLoadUnique()
        {
            // Groups identical names (case-sensitive), keeps groups of more than one, and sorts
            // them by count. For example, {"cn","mail","cn"} yields one entry, "cn" with count 2.
            var duplicateChecker = from    toLoadAttribute
                                   in      AttributesToLoad
                                   group   toLoadAttribute by toLoadAttribute                   // Pick values for group key x
                                   into    g                                                    // For each group identified by key g
                                   select  new { g, count = g.Count() }                         // Count is calculated from common key g
                                   into    g                                                    // Output of stage g
                                   where   g.count > 1                                          // Include in the sequence g where g has more than 1 occurrence             
                                   orderby g.count descending                                   // Order by the number of occurrences, most first
                                   select  new { Value = g.g.Key, g.count };                    // Select key and count

            var duplicatesInfo = duplicateChecker.ToList();
            
            if (duplicatesInfo.Any())
            {
                // Only the most repeated value is named in the message, even when several names
                // repeat.
                throw new Exception(string.Format("Duplicate value was detected in the AttributesToLoad property{0} ", duplicatesInfo[0].Value) );
            }
        }

        /// <summary>
        /// A count mismatch and a name mismatch both lead to ReinitializeMetaData. The name check
        /// runs on the columns as they stand after any rebuild from the count check.
        /// </summary>
        private void DoesEachSuppliedActiveDirectoryAttributeHasOutputColumn()
        {
            var output = ComponentMetaData.OutputCollection[0];
            DoesNumberOfAttributesToLoadMatchTheNumberOfOutputColumns(output);
            DoAttributesToLoadNamesMatchOutputColumnNames(output);
        }

        private void DoesNumberOfAttributesToLoadMatchTheNumberOfOutputColumns(IDTSOutput100 output)
        {
            var outputColumnCount = output.OutputColumnCollection.Count;
            // This count includes the identifier attribute when the getter appended it. So a
            // stored list of two names without it expects three output columns.
            var attributesToLoadCount = AttributesToLoad.Length;

            if (attributesToLoadCount != outputColumnCount) ReinitializeMetaData();
        }

        private void DoAttributesToLoadNamesMatchOutputColumnNames(IDTSOutput100 output)
        {
            foreach (IDTSOutputColumn100 column in output.OutputColumnCollection)
            {
                if (!AttributesToLoad.Contains(column.Name))
                {
                    // The rebuild replaces the collection being walked, and its columns then match
                    // AttributesToLoad, so the loop stops there.
                    ReinitializeMetaData();
                    break;
                }
            }
        }





        private void ValidateCustomProperties()
        {
            DoesLdapConnectionContainerContainAllMandatoryProperties();
            DoesLdapQueryPropertiesContainerContainAllMandatoryFields();
        }

        private void DoesLdapConnectionContainerContainAllMandatoryProperties()
        {
            // Any missing or default setting stops validation with an exception before any
            // connection is attempted.
            if (string.IsNullOrEmpty(HostOrDomainName))
            { 
                throw new Exception("HostOrDomainName is a mandatory attribute");
            } 

            // A port of 0 is treated as not set.
            if (LdapHostPortNumber == 0)
            { 
                throw new Exception("PortNumber is a mandatory attribute");
            } 

            // An account name and password are required only when the process security context is
            // not used.
            if (!UseProcessSecurityContextFlag && string.IsNullOrEmpty(ConnectionAccountName))
            { 
                throw new Exception("You chose not to use task's security context, but did not provide ConnectionAccountName value");
            } 

            if (!UseProcessSecurityContextFlag && string.IsNullOrEmpty(ConnectionAccountPassword))
            { 
                throw new Exception("You chose not to use task's security context, but did not provide ConnectionAccountPassword value");
            } 

        }

        private void DoesLdapQueryPropertiesContainerContainAllMandatoryFields()
        {
            if (string.IsNullOrEmpty(SearchBaseDN))
            { 
                throw new Exception("SearchBasedDN is a mandatory property");
            } 

            if (string.IsNullOrEmpty(SearchFilter))
            { 
                throw new Exception("SearchFilter is a mandatory property");
            } 

            // Only null is rejected here. An empty array still passes, and its getter then holds
            // just the identifier attribute.
            if (AttributesToLoad == null)
            { 
                throw new Exception("AttributesToLoad is a mandatory property");
            } 

            // A page size of 0 counts as not set.
            if (PageSize == 0)
            { 
                throw new Exception("PageSize in a mandatory attribute");
            } 

            if (string.IsNullOrEmpty(UniqueObjectIdentifierAttribute))
            { 
                throw new Exception("UniqueObjectIdentifierAttribute is a mandatory property");
            } 

        }
        #endregion

        
        
        


        #region Runtime specific properties
        /// <summary>
        /// Every runtime property reads its custom property on each access and casts it. Setters
        /// throw, so values can change only through the custom property collection. Some keys
        /// differ from the property names: PortNumber, UseTaskSecurityContext, BaseDN,
        /// LdapPrimaryKeyEquivalent and MaxColumnSpaceAllocation.
        /// </summary>
        public string HostOrDomainName
        {
            get
            {
                return (string)ComponentMetaData.CustomPropertyCollection["HostOrDomainName"].Value;
            }
            set { throw new NotSupportedException(); }
        }

        public int LdapHostPortNumber
        {
            get
            {
                return (int)ComponentMetaData.CustomPropertyCollection["PortNumber"].Value;
            }
            set { throw new NotSupportedException(); }
        }

        public string ConnectionAccountName
        {
            get
            {
                return (string) ComponentMetaData.CustomPropertyCollection["ConnectionAccountName"].Value;
            }
            set { throw new NotSupportedException(); }
        }

        public string ConnectionAccountPassword
        {
            get
            {
                return (string) ComponentMetaData.CustomPropertyCollection["ConnectionAccountPassword"].Value;
            }
            set { throw new NotSupportedException(); }
        }

        public bool UseProcessSecurityContextFlag
        {
            get
            {
                return (bool) ComponentMetaData.CustomPropertyCollection["UseTaskSecurityContext"].Value;
            } 
            set { throw new NotSupportedException(); }
        }

        public bool UseSSLFlag
        {
            get
            {
                return (bool) ComponentMetaData.CustomPropertyCollection["UseSSL"].Value;
            }
        }

        public AuthType AuthType
        {
            get
            {
                var valueAsString = ComponentMetaData.CustomPropertyCollection["AuthenticationType"].Value.ToString();
                
                // Matching ignores case, so "negotiate" and "Negotiate" both give
                // AuthType.Negotiate. Any other text throws.
                switch (valueAsString.ToUpperInvariant())
                {
                    case("NEGOTIATE"):
                        return AuthType.Negotiate;

                    case("BASIC"):
                        return AuthType.Basic;

                    default:
                        throw new Exception(string.Format("Unsupported authentication type was provided {0}", ComponentMetaData.CustomPropertyCollection["AuthenticationType"].Value));
                }
            }

            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Each read builds a new connection from the current settings. Callers wrap it in using so
        /// that each one is disposed.
        /// </summary>
        private LdapConnection LdapConnection
        {
            get
            {
                return new LdapConnectionFactory(this).Create();
            }
        }

        public string SearchFilter
        {
            get
            {
                return (string) ComponentMetaData.CustomPropertyCollection["SearchFilter"].Value;
            } 
            set { throw new NotSupportedException(); }
        }

        public string SearchBaseDN
        {
            get
            {
                return (string) ComponentMetaData.CustomPropertyCollection["BaseDN"].Value;
            } 
            set { throw new NotSupportedException(); }
        }

        public string[] AttributesToLoad
        {
            get
            {
                // The identifier attribute is appended when it isn't already listed, ignoring
                // case. {"cn","mail"} with "objectGUID" returns {"cn","mail","objectGUID"}.
                // Array.Resize copies into a new array, so the stored property value keeps its
                // original contents.
                var value = (string[])ComponentMetaData.CustomPropertyCollection["AttributesToLoad"].Value;

                if (value != null && !value.Contains(UniqueObjectIdentifierAttribute, StringComparer.OrdinalIgnoreCase))
                {
                    Array.Resize(ref value, value.Length + 1);
                    value[value.Length - 1] = UniqueObjectIdentifierAttribute;
                }
                
                return value;
            }
            set { throw new NotSupportedException(); }
        }

        public int PageSize
        {
            get
            {
                return (int)ComponentMetaData.CustomPropertyCollection["PageSize"].Value;
            }
        }

        public string UniqueObjectIdentifierAttribute
        {
            get
            {
                return ComponentMetaData.CustomPropertyCollection["LdapPrimaryKeyEquivalent"].Value.ToString();
            } 
            set { throw new NotSupportedException(); }
        }

        public bool IncludeObjectOwnerInfo
        { 
            get
            {
                return (bool) ComponentMetaData.CustomPropertyCollection["IncludeObjectOwnerInfo"].Value;
            } 
            set { throw new NotSupportedException(); }
        }

        public bool IsDomainScopeEnforced
        {
            get
            {
                return (bool) ComponentMetaData.CustomPropertyCollection["DomainScopeEnforced"].Value;
            } 
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Each read creates a new request object from the current properties.
        /// </summary>
        private PagedSearchRequest PagedSearchRequest
        {
            get { return new PagedSearchRequest(this); }
        }

        public int MaxStringAllocationSize
        {
            get
            {
                return (int) ComponentMetaData.CustomPropertyCollection["MaxColumnSpaceAllocation"].Value;
            }
        }
        

        /// <summary>
        /// Each of these group getters returns an empty group when its custom property is null.
        /// Otherwise it copies the stored string array into a list for the group's constructor.
        /// </summary>
        public Int64DateTimeEncodedAttributeGroup Int64EncodedAttributeDateTimeAttributes
        {
            get
            {
                if (ComponentMetaData.CustomPropertyCollection["Int64EncodedDateTimeAttributes"].Value != null)
                {
                    var csvList = new List<string>((string[])ComponentMetaData.CustomPropertyCollection["Int64EncodedDateTimeAttributes"].Value);
                    return new Int64DateTimeEncodedAttributeGroup(csvList);
                }

                return new Int64DateTimeEncodedAttributeGroup();
            }
        }

        public GuidEncodedAttributeGroup GuidEncodedAttributeBinaryAttributes
        {
            get
            {
                if (ComponentMetaData.CustomPropertyCollection["GuidEncodedBinaryAttributes"].Value != null)
                {
                    var csvList = new List<string>((string[])ComponentMetaData.CustomPropertyCollection["GuidEncodedBinaryAttributes"].Value);
                    return new GuidEncodedAttributeGroup(csvList);
                }

                return new GuidEncodedAttributeGroup();
            }
        }

        public SidEncodedAttributeGroup SidEncodedAttributeBinaryAttributes
        {
            get
            {
                if (ComponentMetaData.CustomPropertyCollection["SidEncodedBinaryAttributes"].Value != null)
                {
                    var csvList = new List<string>((string[])ComponentMetaData.CustomPropertyCollection["SidEncodedBinaryAttributes"].Value);
                    return new SidEncodedAttributeGroup(csvList);
                }

                return new SidEncodedAttributeGroup();
            }
        }

        public StringEncodedIntAttributeGroup StringEncodedIntAttributes
        {
            get
            {
                if (ComponentMetaData.CustomPropertyCollection["StringEncodedIntAttributes"].Value != null)
                {
                    var csvList = new List<string>((string[])ComponentMetaData.CustomPropertyCollection["StringEncodedIntAttributes"].Value);
                    return new StringEncodedIntAttributeGroup(csvList);
                }

                return new StringEncodedIntAttributeGroup();
            }
        }

        public AttributesWhichMayRequireExpansionGroup AttributesWhichMayRequireExpansion
        {
            get
            {
                if (ComponentMetaData.CustomPropertyCollection["AttributesWhichMayRequireExpansion"].Value != null)
                {
                    var csvList = new List<string>((string[])ComponentMetaData.CustomPropertyCollection["AttributesWhichMayRequireExpansion"].Value);
                    return new AttributesWhichMayRequireExpansionGroup(csvList);
                }

                return new AttributesWhichMayRequireExpansionGroup();
            }
        }
        #endregion
        
        
        
        

        #region SSIS Events Handlers
        /// <summary>
        /// Starts from nothing by removing inputs, outputs, custom properties and runtime
        /// connections, then adds the custom properties and one output. Other code reaches that
        /// output as OutputCollection[0]. Columns are added later by ReinitializeMetaData.
        /// </summary>
        public override void ProvideComponentProperties()
        {
            RemoveAllInputsOutputsAndCustomProperties();
            ComponentMetaData.RuntimeConnectionCollection.RemoveAll();
            
            var customPropertyInitializer = new CustomPropertiesInitializer(ComponentMetaData);
            customPropertyInitializer.AddCustomProperties();

            var output = ComponentMetaData.OutputCollection.New();
            output.Name = "output";                

        }


        /// <summary>
        /// Applies the data type chosen in the advanced editor straight to the column, with no type
        /// check here.
        /// </summary>
        public override void SetOutputColumnDataTypeProperties(int outputID, 
                                                               int outputColumnID, 
                                                               DataType dataType,
                                                               int length, 
                                                               int precision, 
                                                               int scale, 
                                                               int codePage)
        {
            var outputCollection = ComponentMetaData.OutputCollection;
            var output = outputCollection.GetObjectByID(outputID);
            var outputColumnCollection = output.OutputColumnCollection;
            var outputColumn = outputColumnCollection.GetObjectByID(outputColumnID);
            outputColumn.SetDataTypeProperties(dataType, length, precision, scale, codePage);
        }


        /// <summary>
        /// Problems surface as exceptions, so VS_ISVALID is returned only when every step passes.
        /// Connectivity is tested on one connection. A separate connection runs the pre-execute
        /// search test, using a metadata factory built with no attribute groups. Column checks come
        /// last and may rebuild the columns.
        /// </summary>
        public override DTSValidationStatus Validate()
        {
            ValidateCustomProperties();
            using (var connection = LdapConnection) ConnectivityValidator.TestConnectivity(connection);
            var metaDataValues = new LdapMetaMapFactoryInitializationValues();
            var metaDataFactory = new LdapMetaMapFactory(metaDataValues);
            using (var connection = LdapConnection) Validation.PreExecuteTest(PagedSearchRequest, connection, metaDataFactory);
            ValidateColumns();

            return DTSValidationStatus.VS_ISVALID;
        }

        /// <summary>
        /// Existing columns are removed first, so a rebuild never leaves stale or duplicate
        /// columns. The rebuild needs a working connection to read the schema.
        /// </summary>
        public override void ReinitializeMetaData()
        {
            ComponentMetaData.OutputCollection[0].OutputColumnCollection.RemoveAll();
            CreateOutputColumnsBasedOnActiveDirectorySchema();
        }
        
        
        public override void PreExecute()
        {
            GenerateColumnsRunTimeInfo();
        }


        /// <summary>
        /// Only the first buffer is written, which matches the single output that
        /// ProvideComponentProperties creates.
        /// </summary>
        public override void PrimeOutput(int outputs, int[] outputIDs, PipelineBuffer[] pipelineBuffers)
        {
            // One connection is kept for the whole run, and disposed when it ends, because each
            // read of LdapConnection opens a new one.
            using (var connection = LdapConnection)
            {
                // These attribute groups must match the ones used when the columns were created,
                // or the values may not fit the column types.
                var metaDataValues =
                    new LdapMetaMapFactoryInitializationValues(
                        GuidEncodedAttributeBinaryAttributes,
                        SidEncodedAttributeBinaryAttributes,
                        Int64EncodedAttributeDateTimeAttributes,
                        StringEncodedIntAttributes,
                        AttributesWhichMayRequireExpansion);
                var metaDataFactory = new LdapMetaMapFactory(metaDataValues);
                var buffer = pipelineBuffers[0];

                /////////////////////////////////////////////////////////////
                // BuildDataTableToHoldResults()                           //
                // By constructing the in-memory data structure once,      //
                // I don’t need to iterate through column definitions      //
                // multiple times to fill in and move into the buffer.     //
                // So I build a table once and fill it up with every       //
                // entry prior to storing that info in a pipe buffer.      //
                /////////////////////////////////////////////////////////////
                var container = ResultToSql.BuildDataTableToHoldResults(PagedSearchRequest, connection,
                                                                               metaDataFactory);

                // This reads PagedSearchRequest again, so the search runs on a new request object,
                // separate from the one used to build the table. Each item is one page of results.
                foreach (var results in PagedSearchRequest.Execute(connection))
                {
                    foreach (SearchResultEntry result in results)
                    {
                        // Rows are cleared for each entry, so the buffer receives only that
                        // entry's rows. Every row added for the entry is copied, not just the
                        // first.
                        container.Rows.Clear();
                        SearchResultToDataTable.ToDataTable(result,
                                                  connection, metaDataFactory,
                                                  container,
                                                  UniqueObjectIdentifierAttribute);
                        foreach (DataRow row in container.Rows)
                        {
                            buffer.AddRow();
                            foreach (DataColumn column in container.Columns)
                            {
                                /////////////////////////////////////////////////////
                                // Treat NULLs in a special way                    //
                                // Especially important for dates too              //
                                // because DateTime.MinValue can cause overflow    //
                                /////////////////////////////////////////////////////
                                if (row[column.ColumnName] != DBNull.Value)
                                {
                                    // A DataTable column with no output column of the same name
                                    // makes this lookup throw KeyNotFoundException.
                                    buffer[runTimeColumnsInfo[column.ColumnName]] = row[column.ColumnName];
                                }
                                else
                                {
                                    buffer.SetNull(runTimeColumnsInfo[column.ColumnName]);
                                }
                            }
                        }
                    }
                }


                // Marks the end of the rows once every page has been read. Downstream components
                // wait for this signal, and it is also sent when the search returns nothing.
                buffer.SetEndOfRowset();
            }
        }

        #endregion
    }
}
