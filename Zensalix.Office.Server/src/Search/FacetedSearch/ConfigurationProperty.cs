namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One setting of a facet provider, such as the managed property it reads.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://vendor.example/office/server/search/2009/12")]
    public class ConfigurationProperty
    {
        string _Key;
        string _Value;

        [DataMember(Name = "Key", IsRequired = true, Order = 1)]
        public string Key { get { return _Key; } set { _Key = value; } }

        [DataMember(Name = "Value", Order = 2)]
        public string Value { get { return _Value; } set { _Value = value; } }
    }
}
