/*
 * FacetProviderConfiguration is a serializable data-contract record for one facet provider: its
 * identity, display name, provider type name, display limits and an optional property collection.
 * GetFacetProvider turns the stored type name into a live provider through reflection. It then
 * links that provider back to the search context and to this configuration.
 */
namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System;
    using System.Runtime.Serialization;

    using Zensalix.Office.Server.Search.FacetedSearch.Providers;

    [Serializable]
    [DataContract(Namespace = "http://vendor.example/office/server/search/2009/12")]
    public class FacetProviderConfiguration
    {
        Guid _ID;
        string _DisplayName;
        string _FacetProviderTypeName;

        int _MaxFacetsToDisplay;
        int _MaxCharactersToDisplay;

        ConfigurationPropertyCollection _Properties;

        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults (a fresh ID, 10
        /// facets, 36 characters) apply only to instances built in code.
        /// </summary>
        public FacetProviderConfiguration()
        {
            ID = Guid.NewGuid();
            MaxFacetsToDisplay = 10;
            MaxCharactersToDisplay = 36;
        }

        [DataMember(Name = "ID", IsRequired = true, Order = 1)]
        public Guid ID { get { return _ID; } set { _ID = value; } }

        [DataMember(Name = "DisplayName", IsRequired = true, Order = 2)]
        public string DisplayName { get { return _DisplayName; } set { _DisplayName = value; } }

        [DataMember(Name = "FacetProviderTypeName", IsRequired = true, Order = 3)]
        public string FacetProviderTypeName { get { return _FacetProviderTypeName; } set { _FacetProviderTypeName = value; } }

        [DataMember(Name = "MaxFacetsToDisplay", IsRequired = true, Order = 4)]
        public int MaxFacetsToDisplay { get { return _MaxFacetsToDisplay; } set { _MaxFacetsToDisplay = value; } }

        [DataMember(Name = "MaxCharactersToDisplay", IsRequired = true, Order = 5)]
        public int MaxCharactersToDisplay { get { return _MaxCharactersToDisplay; } set { _MaxCharactersToDisplay = value; } }

        /// <summary>
        /// This is null by default, and with EmitDefaultValue false a null collection is left out
        /// of the serialized output.
        /// </summary>
        [DataMember(Name = "Properties", EmitDefaultValue = false, Order = 6)]
        public ConfigurationPropertyCollection Properties { get { return _Properties; } set { _Properties = value; } }

        public IFacetProvider GetFacetProvider(FacetedSearchContext context)
        {
            if (null == FacetProviderTypeName) { throw new ArgumentNullException("FacetProviderTypeName"); }
            // throwOnError is true, so a name that cannot be resolved throws instead of returning
            // null; ignoreCase is true, so casing in the stored name does not matter.
            Type type = Type.GetType(FacetProviderTypeName, true, true);
            // This needs a public parameterless constructor. The as cast yields null when the type
            // does not implement IFacetProvider, which the next check turns into an
            // ArgumentException.
            IFacetProvider provider = Activator.CreateInstance(type) as IFacetProvider;
            if (null == provider) { throw new ArgumentException(string.Format("Invalid Facet Provider: {0}", FacetProviderTypeName), "FacetProviderTypeName"); }
            // Every call creates a new provider, each given the caller's context and this
            // configuration.
            provider.FacetedSearchContext = context;
            provider.Configuration = this;
            return provider;
        }
    }
}
