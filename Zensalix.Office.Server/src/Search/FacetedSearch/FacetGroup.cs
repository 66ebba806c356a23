namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The facets of one configuration as they are shown: the first MaxFacetsToDisplay of them, a
    /// display name longer than MaxCharactersToDisplay cut to that many characters and "...".
    /// </summary>
    public class FacetGroup
    {
        FacetProviderConfiguration _Configuration;
        IList<Facet> _Facets;

        public FacetGroup(FacetProviderConfiguration configuration, IEnumerable<Facet> facets)
        {
            Configuration = configuration;
            Facets = facets.Take(configuration.MaxFacetsToDisplay).Select(f => Cut(f, configuration.MaxCharactersToDisplay)).ToList();
        }

        public FacetProviderConfiguration Configuration { get { return _Configuration; } private set { _Configuration = value; } }
        public string DisplayName { get { return Configuration.DisplayName; } }
        public IList<Facet> Facets { get { return _Facets; } private set { _Facets = value; } }

        private static Facet Cut(Facet facet, int maxCharacters)
        {
            if (facet.DisplayName.Length <= maxCharacters) { return facet; }
            return new Facet(facet.FacetedSearchContext, facet.Configuration, facet.Key,
                facet.DisplayName.Substring(0, maxCharacters) + "...", facet.FilterString)
            {
                Count = facet.Count,
                CustomRenderer = facet.CustomRenderer
            };
        }
    }
}
