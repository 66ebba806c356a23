/*
 * Feature activation records nested by scope: the farm record holds web application records, each
 * of those holds site records, and those hold web records. The farm record also starts with an
 * empty DeactivatedFeatures list.
 */
using System;
using System.Collections.Generic;
using Zensalix.SharePoint.WSPUtil;

namespace Zensalix.SharePoint.StsAdmin
{
    [Serializable]
    public class FarmFeatureActivations : BaseParentFeatureActivations<WebApplicationFeatureActivations>
    {
        public FarmFeatureActivations()
        {
            DeactivatedFeatures = new List<WSPFeatureDefinition>();
        }

        /// <summary>
        /// Replaceable only inside the class, so callers add to or clear this list but never swap
        /// it out.
        /// </summary>
        public List<WSPFeatureDefinition> DeactivatedFeatures { get; private set; }
    }

    [Serializable]
    public class WebApplicationFeatureActivations : BaseParentFeatureActivations<SiteFeatureActivations>
    {

    }

    [Serializable]
    public class SiteFeatureActivations : BaseParentFeatureActivations<WebFeatureActivations>
    {

    }

    [Serializable]
    public class WebFeatureActivations : BaseFeatureActivations
    {

    }
}
