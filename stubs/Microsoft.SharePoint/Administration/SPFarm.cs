// Stand-in for SharePoint's farm (not SharePoint): the farm lives in one XML file whose path the
// ZENSALIX_FARM setting gives (an environment variable, or an appSetting of a web application).
// It is loaded on first use of SPFarm.Local, loaded again when another process has written it,
// and saved by the object model's Update calls. Feature definitions come from the 12 hive folders
// that the ZENSALIX_HIVE setting lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        private Hashtable _properties;

        internal SPPersistedObject(XElement element, SPFarm farm)
        {
            Element = element;
            Farm = farm ?? (SPFarm)this;
        }

        internal XElement Element { get; private set; }
        public SPFarm Farm { get; private set; }
        public Guid Id { get { return Xml.Id(Element); } }
        public string Name { get { return (string)Element.Attribute("Name"); } }

        public Hashtable Properties
        {
            get { return _properties ?? (_properties = Xml.ReadBag(Element, "Property")); }
        }

        public virtual void Update()
        {
            if (_properties != null) Xml.WriteBag(Element, "Property", _properties);
            Farm.Save();
        }
    }

    public class SPFarm : SPPersistedObject
    {
        public const string FarmSetting = "ZENSALIX_FARM";
        public const string HiveSetting = "ZENSALIX_HIVE";
        private static readonly object Sync = new object();
        private static SPFarm _local;
        private readonly Dictionary<XElement, SPPersistedObject> _objects = new Dictionary<XElement, SPPersistedObject>();
        private readonly string _path;
        private DateTime _stamp;
        private SPFeatureDefinitionCollection _featureDefinitions;

        private SPFarm(string path, XDocument document) : base(document.Root, null)
        {
            _path = path;
            Element.AddAnnotation(this);
            if (path != null && File.Exists(path)) _stamp = File.GetLastWriteTimeUtc(path);
        }

        public static SPFarm Local
        {
            get
            {
                lock (Sync)
                {
                    var path = Setting(FarmSetting);
                    // When the farm setting is missing or names no file, this gives an empty farm
                    // kept only in memory. SharePoint's SPFarm.Local is null on a machine that is
                    // not joined to a farm.
                    if (_local == null || _local._path != path || (path != null && File.Exists(path) && File.GetLastWriteTimeUtc(path) != _local._stamp))
                        _local = new SPFarm(path, path != null && File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Farm")));
                    return _local;
                }
            }
        }

        internal static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? ConfigurationManager.AppSettings[name];
        }

        /// <summary>
        /// A farm file without a BuildVersion attribute reports a fixed version here, where
        /// SharePoint reports the build installed on the farm.
        /// </summary>
        public Version BuildVersion { get { return new Version((string)Element.Attribute("BuildVersion") ?? "12.0.0.4518"); } }
        public SPServiceCollection Services { get { return new SPServiceCollection(this); } }
        public SPTimerService TimerService { get { return Services.GetValue<SPTimerService>(); } }
        public IEnumerable<SPSolution> Solutions { get { return Element.Elements("Solution").Select(e => new SPSolution((string)e.Attribute("Name"))); } }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return _featureDefinitions ?? (_featureDefinitions = new SPFeatureDefinitionCollection(Setting(HiveSetting))); }
        }

        internal IEnumerable<SPWebApplication> WebApplications
        {
            get { return Element.Elements("WebApplication").Select(e => (SPWebApplication)Wrap(e)); }
        }

        /// <summary>The login of the user that pages and sites opened without a token run as.</summary>
        internal string CurrentUser { get { return (string)Element.Attribute("CurrentUser") ?? SPUser.SystemLogin; } }

        internal string ResolvePath(string path)
        {
            return path == null || _path == null ? path : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_path)), path);
        }

        /// <summary>One object per persisted element, as SharePoint keeps one per persisted id.</summary>
        internal SPPersistedObject Wrap(XElement element)
        {
            SPPersistedObject value;
            if (!_objects.TryGetValue(element, out value))
            {
                switch (element.Name.LocalName)
                {
                    case "WebApplication":
                        value = (bool?)element.Attribute("Admin") == true ? new SPAdministrationWebApplication(element, this) : new SPWebApplication(element, this);
                        break;
                    case "JobDefinition":
                        value = new SPJobDefinition(element, this);
                        break;
                    default:
                        value = (SPPersistedObject)Activator.CreateInstance(Type.GetType(typeof(SPService).Namespace + "." + (string)element.Attribute("Type")),
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { element, this }, null);
                        break;
                }
                _objects[element] = value;
            }
            return value;
        }

        internal void Save()
        {
            // With no farm file, Update changes only the in-memory farm, where SharePoint writes
            // persisted objects to its configuration database.
            if (_path == null) return;
            Element.Document.Save(_path);
            _stamp = File.GetLastWriteTimeUtc(_path);
        }
    }

    public class SPSolution
    {
        internal SPSolution(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class SPServiceCollection
    {
        private readonly SPFarm _farm;

        internal SPServiceCollection(SPFarm farm) { _farm = farm; }

        public T GetValue<T>() where T : SPService
        {
            return GetValue<T>(string.Empty);
        }

        /// <summary>The farm has one service of each type; the empty name is the default one.</summary>
        public T GetValue<T>(string name) where T : SPService
        {
            // The name argument is ignored here, and a missing service is added to the farm
            // element. SharePoint's GetValue looks the name up and gives null when no object
            // matches.
            var element = _farm.Element.Elements("Service").FirstOrDefault(e => (string)e.Attribute("Type") == typeof(T).Name);
            if (element == null) _farm.Element.Add(element = new XElement("Service", new XAttribute("Type", typeof(T).Name), new XAttribute("Id", Guid.NewGuid())));
            return (T)_farm.Wrap(element);
        }
    }

    public abstract class SPService : SPPersistedObject
    {
        internal SPService(XElement element, SPFarm farm) : base(element, farm) { }

        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(this); } }
        public IEnumerable<SPRunningJob> RunningJobs { get { return Element.Elements("RunningJob").Select(e => new SPRunningJob(this, e)).ToList(); } }
    }

    public class SPTimerService : SPService
    {
        internal SPTimerService(XElement element, SPFarm farm) : base(element, farm) { }
    }

    public class SPWebService : SPService
    {
        internal SPWebService(XElement element, SPFarm farm) : base(element, farm) { }

        /// <summary>The content web applications; Central Administration's is not among them.</summary>
        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(Farm.WebApplications.Where(w => !w.IsAdministrationWebApplication)); }
        }

        /// <summary>
        /// Queues a one-time timer job that, when it runs, writes the web.config of every web
        /// application from its base file and its modifications.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            Element.Add(new XElement("JobDefinition", new XAttribute("Id", Guid.NewGuid()),
                new XAttribute("Title", "Web.Config Update"), new XAttribute("Kind", "WebConfig"),
                new XAttribute("Schedule", "OneTime"), new XAttribute("Time", DateTime.Now.ToString("s"))));
            Farm.Save();
        }
    }

    /// <summary>Reads and writes the XML the stand-in keeps its objects in.</summary>
    internal static class Xml
    {
        internal static SPFarm Farm(XElement element)
        {
            return element.Document.Root.Annotation<SPFarm>();
        }

        internal static Guid Id(XElement element)
        {
            var id = (string)element.Attribute("Id");
            return id == null ? Guid.Empty : new Guid(id);
        }

        internal static Hashtable ReadBag(XElement element, string name)
        {
            var bag = new Hashtable();
            foreach (var property in element.Elements(name))
                bag[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
            return bag;
        }

        /// <summary>Entries whose value is null are dropped, as SharePoint drops them.</summary>
        internal static void WriteBag(XElement element, string name, IEnumerable bag)
        {
            element.Elements(name).Remove();
            foreach (DictionaryEntry entry in bag)
                if (entry.Value != null)
                    element.Add(new XElement(name, new XAttribute("Key", entry.Key), new XAttribute("Value", entry.Value)));
        }

        internal static bool IsUnder(string url, string baseUrl)
        {
            url = url.TrimEnd('/');
            baseUrl = baseUrl.TrimEnd('/');
            return url.Equals(baseUrl, StringComparison.OrdinalIgnoreCase) || url.StartsWith(baseUrl + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
