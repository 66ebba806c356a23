/*
 * Stores a section group's parent link, name and Type as plain settable properties, with no checks
 * or change logic.
 */
using System;

namespace Zensalix.SharePoint.Features.Util
{
    public class SectionGroup : ISectionGroupElement
    {
        private SectionGroup _Parent;
        /// <summary>
        /// Null until assigned; the setter only stores the reference and updates nothing on the
        /// parent.
        /// </summary>
        public SectionGroup Parent { get => _Parent; set => _Parent = value; }

        private string _Name;
        public string Name { get => _Name; set => _Name = value; }

        private Type _Type;
        public Type Type { get => _Type; set => _Type = value; }


    }
}
