/*
 * Exception thrown when given parameters may not be used together; its message joins their names
 * with " and " through StringUtils.Delimit.
 */
using System;
using System.Linq;
using Zensalix.SharePoint.Features.Util;
using Zensalix.SharePoint.StsAdmin.Util;

namespace Zensalix.SharePoint.StsAdmin
{
    public class InvalidParameterCombinationException : Exception
    {
        public InvalidParameterCombinationException(params Parameter[] parameters)
            : base(string.Format("The parameters {0} cannot be used in combination",
                                 StringUtils.Delimit(parameters.Select(p => p.Name), " and ")))
        { }
    }
}
