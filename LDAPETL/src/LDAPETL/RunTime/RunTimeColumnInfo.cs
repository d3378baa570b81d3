using System;namespace LDAPETL.RunTime{/// <summary>
/// just holds column info in runtime object for easier management
/// </summary>
public struct RunTimeColumnInfo{private int index;private string name;private bool isMappedToMultiValueADAttribute;private string activeDirectoryAttributeMapping;/// <summary>
/// column index 
/// </summary>
public int Index{get{return index;}set{index=value;}}/// <summary>
/// name of column
/// </summary>
public string Name{get{return name;}set{name=value;}}/// <summary>
/// is this column a multi-value attribute
/// </summary>
public bool IsMappedToMultiValueADAttribute{get{return isMappedToMultiValueADAttribute;}set{isMappedToMultiValueADAttribute=value;}}public string ActiveDirectoryAttributeMapping{get{return activeDirectoryAttributeMapping;}set{activeDirectoryAttributeMapping=value;}}}}
