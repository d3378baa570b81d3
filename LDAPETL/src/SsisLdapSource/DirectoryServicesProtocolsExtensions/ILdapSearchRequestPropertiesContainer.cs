/*
 * Holds the settings a search request is built from: base DN, filter, attributes to load, page
 * size, the key attribute, and two option flags.
 */
namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public interface ILdapSearchRequestPropertiesContainer
    {
        string SearchBaseDN { get; set; }
        string SearchFilter { get; set; }
        string[] AttributesToLoad { get; set; }
        int PageSize { get; }
        string UniqueObjectIdentifierAttribute { get; set; }
        bool IncludeObjectOwnerInfo { get; set; }
        bool IsDomainScopeEnforced { get; set; }
    }
}
