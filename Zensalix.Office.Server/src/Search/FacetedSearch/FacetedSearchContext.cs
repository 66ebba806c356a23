/*
 * Tracks which facets are active, grouped by configuration ID, and carries that set across
 * postbacks through view state. Add and Remove keep one list of facet keys per configuration, and
 * IsActiveFacet checks a facet against it. SaveToViewState writes a Hashtable of string arrays,
 * and LoadFromViewState builds a new context from it by replaying AddActiveFacet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Zensalix.Office.Server.Search.FacetedSearch
{
    public class FacetedSearchContext
    {
        public const string ViewStateKey = "FacetedSearchContext";

        /// <summary>
        /// Maps a configuration ID to its active facet keys. A configuration whose last key is
        /// removed is dropped, so an entry that is present means at least one key is active.
        /// </summary>
        private Dictionary<Guid, IList<string>> _activeFacets = new Dictionary<Guid, IList<string>>();

        public void AddActiveFacet(Guid configurationID, string facetKey)
        {
            // A key added twice is stored twice, and one RemoveActiveFacet call takes out only one
            // copy.
            if (_activeFacets.ContainsKey(configurationID)) _activeFacets[configurationID].Add(facetKey);
            else _activeFacets[configurationID] = new List<string> { facetKey };
        }

        public void RemoveActiveFacet(Guid configurationID, string facetKey)
        {
            if (_activeFacets.ContainsKey(configurationID))
            {
                var facetKeys = _activeFacets[configurationID];
                facetKeys.Remove(facetKey);
                if (facetKeys.Count == 0) _activeFacets.Remove(configurationID);
            }
        }

        public bool IsActiveFacet(Facet facet)
        {
            return _activeFacets.ContainsKey(facet.Configuration.ID) &&
                _activeFacets[facet.Configuration.ID].Contains(facet.Key);
        }

        public void SaveToViewState(StateBag viewState)
        {
            Hashtable serializableDictionary = new Hashtable();
            foreach (var configurationId in _activeFacets.Keys)
            {
                // Each list is copied into an array, so the stored value is a plain array rather
                // than the live list.
                serializableDictionary[configurationId] = _activeFacets[configurationId].ToArray();
            }

            viewState[ViewStateKey] = serializableDictionary;
        }

        public static FacetedSearchContext LoadFromViewState(StateBag viewState)
        {
            FacetedSearchContext context = new FacetedSearchContext();
            // Missing state, or state that is not a Hashtable, yields an empty context.
            Hashtable serializableDictionary = viewState[ViewStateKey] as Hashtable;
            if (serializableDictionary != null)
            {
                foreach (Guid configurationId in serializableDictionary.Keys)
                {
                    string[] facetKeys = serializableDictionary[configurationId] as string[];
                    foreach (string facetKey in facetKeys)
                    {
                        context.AddActiveFacet(configurationId, facetKey);
                    }
                }
            }

            return context;
        }
    }
}
