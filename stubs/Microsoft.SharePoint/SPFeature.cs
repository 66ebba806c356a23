// Stand-in for SharePoint's features (not SharePoint): definitions are the feature.xml files of
// the hive's TEMPLATE/FEATURES folders; activations are Feature elements of the farm file.
// Activation provisions the files of the feature's Modules and runs the receiver's
// FeatureActivated; deactivation runs FeatureDeactivating, as SharePoint does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope
    {
        Farm,
        WebApplication,
        Site,
        Web
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature) { Feature = feature; }

        public SPFeature Feature { get; private set; }
        public SPFeatureDefinition Definition { get { return Feature.Definition; } }
    }

    public class SPFeature
    {
        internal SPFeature(Guid definitionId, object parent)
        {
            DefinitionId = definitionId;
            Parent = parent;
        }

        public Guid DefinitionId { get; private set; }
        public object Parent { get; private set; }
        public SPFeatureDefinition Definition { get { return SPFarm.Local.FeatureDefinitions[DefinitionId]; } }
    }

    public class SPFeatureDefinition
    {
        private readonly string _folder;
        private readonly XElement _feature;

        internal SPFeatureDefinition(string featureXml)
        {
            _folder = Path.GetDirectoryName(featureXml);
            _feature = XDocument.Load(featureXml).Root;
        }

        public Guid Id { get { return new Guid((string)_feature.Attribute("Id")); } }
        public string DisplayName { get { return Path.GetFileName(_folder); } }
        public SPFeatureScope Scope { get { return (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)_feature.Attribute("Scope"), true); } }

        /// <summary>
        /// The culture is ignored in this stub; SharePoint uses it to resolve the resource strings
        /// of the manifests.
        /// </summary>
        public SPElementDefinitionCollection GetElementDefinitions(CultureInfo culture)
        {
            var elements = new SPElementDefinitionCollection();
            foreach (var manifest in _feature.Descendants().Where(e => e.Name.LocalName == "ElementManifest"))
            {
                var document = new XmlDocument();
                document.Load(Path.Combine(_folder, (string)manifest.Attribute("Location")));
                elements.AddRange(document.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e => new SPElementDefinition(e)));
            }
            return elements;
        }

        internal SPFeatureReceiver CreateReceiver()
        {
            var receiverClass = (string)_feature.Attribute("ReceiverClass");
            if (receiverClass == null) return null;
            return (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(receiverClass + ", " + (string)_feature.Attribute("ReceiverAssembly"), true));
        }

        /// <summary>Adds the files of each Module to the list of the web whose Url the Module names.</summary>
        internal void Provision(object parent)
        {
            var web = parent as SPWeb ?? (parent is SPSite ? ((SPSite)parent).RootWeb : null);
            if (web == null) return;
            // Only Module elements are provisioned here, each File only as a named item of an
            // existing list, with no content. SharePoint also provisions fields, content types,
            // list instances and the other element types, and it stores the files themselves.
            foreach (var module in GetElementDefinitions(CultureInfo.InvariantCulture).Select(e => e.XmlDefinition).Where(e => e.LocalName == "Module"))
            {
                var list = web.Element.Elements("List").FirstOrDefault(l => (string)l.Attribute("Url") == module.Attributes["Url"].Value);
                if (list == null) continue;
                foreach (XmlElement file in module.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "File"))
                {
                    var name = file.Attributes["Url"].Value;
                    list.Elements("Item").Where(i => (string)i.Attribute("Name") == name).Remove();
                    list.Add(new XElement("Item", new XAttribute("Id", list.Elements("Item").Select(i => (int)i.Attribute("Id")).DefaultIfEmpty().Max() + 1), new XAttribute("Name", name)));
                }
            }
        }
    }

    public class SPFeatureCollection : List<SPFeature>
    {
        private readonly XElement _owner;
        private readonly object _parent;

        internal SPFeatureCollection(XElement owner, object parent)
            : base(owner.Elements("Feature").Select(e => new SPFeature(Xml.Id(e), parent)))
        {
            _owner = owner;
            _parent = parent;
        }

        public SPFeature Add(Guid featureId)
        {
            var farm = Xml.Farm(_owner);
            var definition = farm.FeatureDefinitions[featureId];
            if (definition == null) throw new InvalidOperationException(string.Format("Feature '{0}' is not installed in this farm, and can not be added to this scope.", featureId));
            if (this.Any(f => f.DefinitionId == featureId)) throw new InvalidOperationException(string.Format("Feature '{0}' is already activated at this scope.", featureId));
            var element = new XElement("Feature", new XAttribute("Id", featureId));
            _owner.Add(element);
            var feature = new SPFeature(featureId, _parent);
            try
            {
                definition.Provision(_parent);
                var receiver = definition.CreateReceiver();
                if (receiver != null) receiver.FeatureActivated(new SPFeatureReceiverProperties(feature));
            }
            catch
            {
                element.Remove();
                throw;
            }
            finally
            {
                farm.Save();
            }
            Add(feature);
            return feature;
        }

        public void Remove(Guid featureId)
        {
            var element = _owner.Elements("Feature").FirstOrDefault(e => Xml.Id(e) == featureId);
            if (element == null) throw new InvalidOperationException(string.Format("Feature '{0}' is not activated at this scope.", featureId));
            var feature = this.First(f => f.DefinitionId == featureId);
            var receiver = feature.Definition == null ? null : feature.Definition.CreateReceiver();
            if (receiver != null) receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            element.Remove();
            Remove(feature);
            Xml.Farm(_owner).Save();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPElementDefinition
    {
        internal SPElementDefinition(XmlElement xmlDefinition) { XmlDefinition = xmlDefinition; }

        public XmlNode XmlDefinition { get; private set; }
    }

    public class SPElementDefinitionCollection : List<SPElementDefinition>
    {
    }

    /// <summary>The features of every TEMPLATE/FEATURES folder of the hive roots the setting lists.</summary>
    public class SPFeatureDefinitionCollection : List<SPFeatureDefinition>
    {
        internal SPFeatureDefinitionCollection(string hive)
        {
            foreach (var root in (hive ?? string.Empty).Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var features = Path.Combine(root, "TEMPLATE", "FEATURES");
                if (Directory.Exists(features))
                    AddRange(Directory.GetDirectories(features).Where(d => File.Exists(Path.Combine(d, "feature.xml"))).Select(d => new SPFeatureDefinition(Path.Combine(d, "feature.xml"))));
            }
        }

        public SPFeatureDefinition this[Guid featureId] { get { return this.FirstOrDefault(d => d.Id == featureId); } }
        public SPFeatureDefinition this[string name] { get { return this.FirstOrDefault(d => d.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
    }
}
