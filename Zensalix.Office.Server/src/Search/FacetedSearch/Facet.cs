/*
 * Facet holds one facet value shown in a faceted search: its key, display name and filter string,
 * together with the search context and provider configuration it came from. All of these are fixed
 * once the constructor runs. The active flag is also fixed then, by asking the context about this
 * facet. Only Count and CustomRenderer can be changed afterwards.
 */
namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System.Web.UI;

    public class Facet
    {
        FacetedSearchContext _FacetedSearchContext;
        FacetProviderConfiguration _Configuration;

        string _Key;
        string _DisplayName;
        string _FilterString;

        bool _IsActive;

        int _Count;

        Control _CustomRenderer;

        public Facet(FacetedSearchContext context, FacetProviderConfiguration configuration, string key, string displayName, string filterString)
        {
            FacetedSearchContext = context;
            Configuration = configuration;
            Key = key;
            DisplayName = displayName;
            FilterString = filterString;
            // This runs last so that every other property is already set when the context receives
            // this facet. A null context throws here.
            IsActive = context.IsActiveFacet(this);
        }

        public FacetedSearchContext FacetedSearchContext { get { return _FacetedSearchContext; } private set { _FacetedSearchContext = value; } }
        public FacetProviderConfiguration Configuration { get { return _Configuration; } private set { _Configuration = value; } }

        public string Key { get { return _Key; } private set { _Key = value; } }
        public string DisplayName { get { return _DisplayName; } private set { _DisplayName = value; } }
        public string FilterString { get { return _FilterString; } private set { _FilterString = value; } }
        
        /// <summary>
        /// This is computed once in the constructor, so later changes to the context's active
        /// facets do not show up in an existing Facet.
        /// </summary>
        public bool IsActive { get { return _IsActive; } private set { _IsActive = value; } }
        
        /// <summary>
        /// This is zero until a caller assigns it.
        /// </summary>
        public int Count { get { return this._Count; } set { this._Count = value; } }
        
        /// <summary>
        /// This is null unless a caller assigns a control.
        /// </summary>
        public Control CustomRenderer { get { return _CustomRenderer; } set { _CustomRenderer = value; } }
    }
}
