/*
 * Builds SPWebConfigModification entries for common web.config elements and adds them to, or
 * removes them from, a web application's modification collection. Each Create method fixes an
 * XPath name, a parent path and the XML to write, always as EnsureChildNode with Sequence 0, and
 * each Modify wrapper hands that entry to Modify with Add or Remove. Entries carry the helper's
 * Owner, given directly or taken from a feature definition ID, except the controls-section entry,
 * which uses the helper's type name. Nothing reaches web.config until SaveChanges persists the web
 * application and applies the modifications.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SPWebConfigModificationType = Zensalix.SharePoint.Util.SPWebConfigModificationType;
using WebConfigEntryActionType = Zensalix.SharePoint.Util.WebConfigEntryActionType;

namespace Zensalix.SharePoint.Administration.Util
{
    public class SPWebConfigModificationHelper
    {
        public string Owner { get; private set; }
        public SPWebApplication WebApp { get; private set; }

        /// <summary>
        /// Every add and remove in this class goes through this property, and the changes are only
        /// stored when SaveChanges calls Update.
        /// </summary>
        private Collection<SPWebConfigModification> WebConfigModifications
        {
            get { return WebApp.WebConfigModifications; }
        }

        public SPWebConfigModificationHelper(SPWebApplication webApp, string owner)
        {
            Owner = owner;
            WebApp = webApp;
        }

        /// <summary>
        /// Uses the feature definition's ID as the owner, so helpers built from the same feature's
        /// properties share one owner and can remove each other's entries.
        /// </summary>
        public SPWebConfigModificationHelper(SPWebApplication webApp, SPFeatureReceiverProperties properties)
            : this(webApp, properties.Definition.Id.ToString())
        { }

        /// <summary>
        /// Any type other than Add or Remove does nothing. Remove is handed a newly built object,
        /// so pass the same arguments that were used for the Add: it takes out the entries with the
        /// same name, path and owner.
        /// </summary>
        public void Modify(SPWebConfigModification modification, SPWebConfigModificationType type)
        {
            switch (type)
            {
                case SPWebConfigModificationType.Add:
                    // No duplicate check is made here, so adding an equal entry twice leaves two
                    // in the collection until a Remove takes out both.
                    WebConfigModifications.Add(modification);
                    break;
                case SPWebConfigModificationType.Remove:
                    // Matching ignores Value and Type, so a Remove can carry different content: an
                    // app setting added with key k and value 1 is still removed by a Remove built
                    // with key k and value 2, since both names are add[@key='k']. ToList snapshots
                    // the matches before any removal, so the collection is not changed under the
                    // running query.
                    foreach (var added in WebConfigModifications.Where(m => m.Name == modification.Name && m.Path == modification.Path && m.Owner == modification.Owner).ToList())
                        WebConfigModifications.Remove(added);
                    break;
            }
        }

        public void ModifyCompilationAssembly(string assemblyName, SPWebConfigModificationType type)
        {
            Modify(CreateCompilationAssemblyModification(assemblyName), type);
        }

        /// <summary>
        /// Passes the assembly's full display name, so the entry names one exact version, culture
        /// and public key token.
        /// </summary>
        public void ModifyCompilationAssembly(Assembly assemblyRef, SPWebConfigModificationType type)
        {
            ModifyCompilationAssembly(assemblyRef.FullName, type);
        }

        public void ModifyHttpModule<T>(string name, WebConfigEntryActionType actionType, SPWebConfigModificationType type) where T : IHttpModule
        {
            Modify(CreateHttpModuleModification<T>(name, actionType), type);
        }

        public void ModifyHttpHandler(HttpHandlerAction handler, WebConfigEntryActionType actionType, SPWebConfigModificationType type)
        {
            Modify(CreateHttpHandlerModification(handler, actionType), type);
        }

        public void ModifyAppSetting(string key, string value, SPWebConfigModificationType type)
        {
            Modify(CreateAppSettingModification(key, value), type);
        }

        public void ModifySectionGroup(SectionGroup sectionGroup, SPWebConfigModificationType type)
        {
            Modify(CreateSectionGroupModification(sectionGroup), type);
        }

        public void ModifySection(Section section, SPWebConfigModificationType type)
        {
            Modify(CreateSectionModification(section), type);
        }

        public void ModifySafeControl(Assembly assembly, string nameSpace, string typeName, bool isSafe, SPWebConfigModificationType type)
        {
            Modify(CreateSafeControlModification(assembly, nameSpace, typeName, isSafe), type);
        }

        /// <summary>
        /// Adds an empty controls element under pages, the parent path that ModifyControl entries
        /// write into. Its owner is this class's type name rather than Owner, so
        /// RemoveAllOwnedModifications leaves it in place and every helper produces the same entry.
        /// </summary>
        public void EnsureControlsSection()
        {
            Modify(CreateControlsSectionModification(), SPWebConfigModificationType.Add);
        }

        public void ModifyControl(string tagPrefix, string @namespace, Assembly assemblyRef, SPWebConfigModificationType type)
        {
            Modify(CreateControlModification(tagPrefix, @namespace, assemblyRef.FullName), type);
        }

        public void ModifyControl(string tagPrefix, string nameSpace, string assemblyName, SPWebConfigModificationType type)
        {
            Modify(CreateControlModification(tagPrefix, nameSpace, assemblyName), type);
        }

        public void ModifyDependentAssembly(string assemblyName, string publicKeyToken, string oldVersionRange, string fullNewVersion, SPWebConfigModificationType type)
        {
            Modify(CreateDependentAssemblyModification(assemblyName, publicKeyToken, oldVersionRange, fullNewVersion), type);
        }

        /// <summary>
        /// name is an XPath and value is raw XML for a direct child of configuration, and both are
        /// used as given, with nothing escaped or built.
        /// </summary>
        public void ModifyRootSection(string name, string value, SPWebConfigModificationType type)
        {
            Modify(CreateRootModification(name, value), type);
        }

        public void RemoveAllOwnedModifications()
        {
            // Walks from the end so removing an item never shifts an index still to be visited:
            // with three entries, removing index 2 leaves indexes 0 and 1 where they were. Owner
            // must match exactly, so entries of other owners stay.
            for (int i = WebConfigModifications.Count - 1; i >= 0; i--)
            {
                var modification = WebConfigModifications[i];
                if (modification.Owner == Owner)
                    WebConfigModifications.Remove(modification);
            }
        }

        /// <summary>
        /// Persists the web application along with its modification collection, then pushes the
        /// persisted modifications out to the farm's web.config files.
        /// </summary>
        public void SaveChanges()
        {
            // Update has to come first, since the apply step works from what is stored; swapping
            // the calls would write the previously saved set.
            WebApp.Update();
            WebApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        public SPWebConfigModification CreateCompilationAssemblyModification(string assemblyName)
        {
            string name = "add[@assembly='" + assemblyName + "']";
            string path = "configuration/system.web/compilation/assemblies";

            // Every Create method sets these same four properties with Sequence 0 and
            // EnsureChildNode, so entry kinds differ only in name, path and Value.
            var modification = new SPWebConfigModification(name, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<add assembly=\"{0}\" />", assemblyName)
            };

            return modification;
        }

        public SPWebConfigModification CreateAppSettingModification(string key, string value)
        {
            // Only the key is in the name, so entries for one key with different values share a
            // name and path.
            string name = "add[@key='" + key + "']";
            string path = "configuration/appSettings";

            var modification = new SPWebConfigModification(name, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<add key=\"{0}\" value=\"{1}\" />", key, value)
            };

            return modification;
        }

        public SPWebConfigModification CreateDependentAssemblyModification(string name, string publicKeyToken, string oldVersion, string newVersion)
        {
            // Finds a dependentAssembly by the name and publicKeyToken attributes on any child
            // element, which is the assemblyIdentity in Value. The versions are left out, so an
            // entry for the same assembly and token matches whatever versions it carries.
            string xpath = string.Format("*[local-name()='dependentAssembly'][*/@name='{0}'][*/@publicKeyToken='{1}']", name, publicKeyToken);
            // assemblyBinding lives in the asm.v1 namespace, and an unprefixed XPath step only
            // matches elements with no namespace, so it is selected by local-name() and
            // namespace-uri(); the same reason gives local-name() in the name.
            string path = "configuration/runtime/*[local-name()='assemblyBinding' and namespace-uri()='urn:schemas-microsoft-com:asm.v1']";

            var modification = new SPWebConfigModification(xpath, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<dependentAssembly><assemblyIdentity name='{0}' publicKeyToken='{1}' /><bindingRedirect oldVersion='{2}' newVersion='{3}' /></dependentAssembly>", name, publicKeyToken, oldVersion, newVersion)
            };
            return modification;
        }

        private void BuildSectionGroupXPath(StringBuilder modXPath, ISectionGroupElement element)
        {
            if (element.Parent == null) return;
            var group = element.Parent;

            modXPath.Insert(0, string.Format("/sectionGroup[@name='{0}']", group.Name));
            BuildSectionGroupXPath(modXPath, group);
        }

        public SPWebConfigModification CreateSectionGroupModification(SectionGroup sectionGroup)
        {
            string name = "sectionGroup[@name='" + sectionGroup.Name + "']";

            var pathBuilder = new StringBuilder();
            BuildSectionGroupXPath(pathBuilder, sectionGroup);
            // The configSections root goes in front last, giving configuration/configSections for
            // a top-level group and configuration/configSections/sectionGroup[@name='A'] for one
            // whose parent is A.
            pathBuilder.Insert(0, "configuration/configSections");

            // Type must be set before this call; SectionGroup<T> sets it from T.
            var modification = new SPWebConfigModification(name, pathBuilder.ToString())
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<sectionGroup name=\"{0}\" type=\"{1}\" />", sectionGroup.Name, sectionGroup.Type.AssemblyQualifiedName)
            };

            return modification;
        }

        public SPWebConfigModification CreateSectionModification(Section section)
        {
            string name = "section[@name='" + section.Name + "']";

            var pathBuilder = new StringBuilder();
            BuildSectionGroupXPath(pathBuilder, section);
            pathBuilder.Insert(0, "configuration/configSections");

            // Type must be set, as Section<T> does. RequirePermission is lower-cased because
            // bool.ToString gives True or False, and AllowDefinition is written as the enum
            // member's name, such as MachineToApplication.
            var modification = new SPWebConfigModification(name, pathBuilder.ToString())
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<section name=\"{0}\" type=\"{1}\" requirePermission=\"{2}\" allowDefinition=\"{3}\" />", section.Name, section.Type.AssemblyQualifiedName, section.RequirePermission.ToString().ToLower(), section.AllowDefinition)
            };

            return modification;
        }

        public SPWebConfigModification CreateSafeControlModification(Assembly assembly, string nameSpace, string typeName, bool isSafe)
        {
            // All three attributes are in the name, so one assembly can hold several SafeControl
            // entries, one per namespace and type name; isSafe is written as True or False.
            string name = "SafeControl[@Assembly='" + assembly.FullName + "' and @Namespace='" + nameSpace + "' and @TypeName='" + typeName + "']";
            string path = "configuration/SharePoint/SafeControls";

            var modification = new SPWebConfigModification(name, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<SafeControl Assembly=\"{0}\" Namespace=\"{1}\" TypeName=\"{2}\" Safe=\"{3}\" />", assembly.FullName, nameSpace, typeName, isSafe)
            };

            return modification;
        }

        public SPWebConfigModification CreateHttpHandlerModification(HttpHandlerAction handler, WebConfigEntryActionType actionType)
        {
            // The action's name, lower-cased, becomes the element: Add gives <add> and Remove
            // gives <remove>.
            string elementName = actionType.ToString().ToLower();
            // Both 0=0 and 1=1 are true in XPath, so the ../httpHandlers step selects the
            // httpHandlers element itself either way; the element step then picks an add or remove
            // node by verb and path.
            string xpath = string.Format("../httpHandlers[{0}]/{1}[@verb='{2}' and @path='{3}']", actionType == WebConfigEntryActionType.Remove ? "0=0" : "1=1", elementName, handler.Verb, handler.Path);
            string path = "configuration/system.web/httpHandlers";

            var value = new StringBuilder().AppendFormat("<{0} verb=\"{1}\" path=\"{2}\"", elementName, handler.Verb, handler.Path);
            // Only an add element gets validate and type; a remove element holds just verb and
            // path.
            if (actionType == WebConfigEntryActionType.Add)
                value.AppendFormat(" validate=\"{0}\" type=\"{1}\"", handler.Validate, handler.Type);
            value.Append(" />");

            var modification = new SPWebConfigModification(xpath, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = value.ToString()
            };

            return modification;
        }

        public SPWebConfigModification CreateHttpModuleModification<T>(string name, WebConfigEntryActionType actionType) where T : IHttpModule
        {
            string elementName = actionType.ToString().ToLower();
            // Built like the handler name, but the node is picked by its name attribute alone.
            string xpath = string.Format("../httpModules[{0}]/{1}[@name='{2}']", actionType == WebConfigEntryActionType.Remove ? "0=0" : "1=1", elementName, name);
            string path = "configuration/system.web/httpModules";

            var value = new StringBuilder().AppendFormat("<{0} name=\"{1}\"", elementName, name);
            // T only supplies the type attribute of an add element; for Remove it does not reach
            // the output.
            if (actionType == WebConfigEntryActionType.Add)
                value.AppendFormat(" type=\"{0}\"", typeof(T).AssemblyQualifiedName);
            value.Append(" />");

            var modification = new SPWebConfigModification(xpath, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = value.ToString()
            };

            return modification;
        }

        private SPWebConfigModification CreateControlsSectionModification()
        {
            string name = "controls";
            string path = "configuration/system.web/pages";

            var modification = new SPWebConfigModification(name, path)
            {
                Owner = GetType().AssemblyQualifiedName,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = "<controls />"
            };

            return modification;
        }

        public SPWebConfigModification CreateControlModification(string tagPrefix, string nameSpace, string assemblyName)
        {
            // Keyed by tag prefix and namespace; the assembly appears only in Value, so a Remove
            // does not need the same assembly name.
            string name = string.Format("add[@tagPrefix='{0}' and @namespace='{1}']", tagPrefix, nameSpace);
            string path = "configuration/system.web/pages/controls";

            var modification = new SPWebConfigModification(name, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<add tagPrefix=\"{0}\" namespace=\"{1}\" assembly=\"{2}\" />", tagPrefix, nameSpace, assemblyName)
            };

            return modification;
        }
        /// <summary>
        /// Unlike the other Create methods, the name is not derived from Value, so the caller keeps
        /// the two consistent.
        /// </summary>
        public SPWebConfigModification CreateRootModification(string name, string value)
        {
            string path = "configuration";

            var modification = new SPWebConfigModification(name, path)
            {
                Owner = Owner,
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = value
            };

            return modification;
        }
    }
}
