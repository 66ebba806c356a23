namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The facet groups of a web part, in display order. Shares the configurations' XML namespace,
    /// so the editor's XML reads back as it was written.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "http://vendor.example/office/server/search/2009/12")]
    public class FacetProviderConfigurationCollection : List<FacetProviderConfiguration>
    {
    }
}
