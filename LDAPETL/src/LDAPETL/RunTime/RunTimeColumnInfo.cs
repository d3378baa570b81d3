using System;namespace LDAPETL.RunTime{/// <summary>
/// just holds column info in runtime object for easier management
/// </summary>
public struct RunTimeColumnInfo{private int i;private string colName;private bool is_multivalued_attr;private string attrName;/// <summary>
/// column index 
/// </summary>
public int Index{get{return i;}set{i=value;}}/// <summary>
/// name of column
/// </summary>
public string Name{get{return colName;}set{colName=value;}}/// <summary>
/// is this column a multi-value attribute
/// </summary>
public bool IsMappedToMultiValueADAttribute{get{return is_multivalued_attr;}set{is_multivalued_attr=value;}}public string ActiveDirectoryAttributeMapping{get{return attrName;}set{attrName=value;}}}}
