using System;
using System.Collections.Generic;

namespace Zensalix.SharePoint.StsAdmin
{
    /// <summary>
    /// A command-line parameter of an STSADM command: declared with its name, description and
    /// type, then marked specified and given the value the user passed.
    /// </summary>
    public class Parameter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ParameterType Type { get; set; }
        public bool IsSpecified { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The declared parameters by name; names match whatever their case, as STSADM's do.
    /// </summary>
    public class ParameterDictionary : Dictionary<string, Parameter>
    {
        public ParameterDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}
