namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [CollectionDataContract(Namespace = "http://vendor.example/office/server/search/2009/12")]
    public class ConfigurationPropertyCollection : List<ConfigurationProperty>
    {
        /// <summary>
        /// The value of the first property with the key, or null when there is none; setting
        /// replaces that value, or adds a property when there is none.
        /// </summary>
        public string this[string key]
        {
            get
            {
                ConfigurationProperty property = Find(p => p.Key == key);
                return null == property ? null : property.Value;
            }
            set
            {
                ConfigurationProperty property = Find(p => p.Key == key);
                if (null == property) { Add(new ConfigurationProperty { Key = key, Value = value }); }
                else { property.Value = value; }
            }
        }
    }
}
