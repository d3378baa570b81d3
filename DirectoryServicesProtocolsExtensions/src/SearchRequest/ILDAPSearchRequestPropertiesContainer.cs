namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    /// <summary>
    /// Any class wishing to implement a PagedSearchRequest must first conform to this interface.
    /// </summary>
    public interface ILdapSearchRequestPropertiesContainer
    {
        /// <summary>
        /// Gets or sets the search base DN.
        /// </summary>
        string SearchBaseDN { get; set; }

        /// <summary>
        /// Gets or sets the search filter.
        /// </summary>
        string SearchFilter { get; set; }

        /// <summary>
        /// Gets or sets the attributes to load.
        /// </summary>
        string[] AttributesToLoad { get; set; }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        int PageSize { get; }

        /// <summary>
        /// Gets or sets the unique object identifier attribute.
        /// </summary>
        string UniqueObjectIdentifierAttribute { get; set; }

        /// <summary>
        /// Gets or sets a flag which indicates the owner information of the object should be obtained.
        /// </summary>
        bool IncludeObjectOwnerInfo { get; set; }

        /// <summary>
        /// Gets or sets a flag which indicates that the search should be enforced within the current domain.
        /// </summary>
        bool IsDomainScopeEnforced { get; set; }
    }
}
