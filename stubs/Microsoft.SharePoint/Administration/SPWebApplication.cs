// Stand-in for SharePoint's web applications and timer jobs (not SharePoint): web applications,
// their site collections and web.config modifications, job definitions and running jobs are
// elements of the farm file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public class SPAlternateUrl
    {
        internal SPAlternateUrl(string incomingUrl, SPUrlZone zone)
        {
            IncomingUrl = incomingUrl;
            UrlZone = zone;
        }

        public string IncomingUrl { get; private set; }
        public SPUrlZone UrlZone { get; private set; }
    }

    public class SPAlternateUrlCollection : List<SPAlternateUrl>
    {
        internal SPAlternateUrlCollection(IEnumerable<SPAlternateUrl> urls) : base(urls) { }
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> webApplications) : base(webApplications) { }

        public SPWebApplication this[Guid id] { get { return this.FirstOrDefault(w => w.Id == id); } }
    }

    public class SPWebApplication : SPPersistedObject
    {
        private Collection<SPWebConfigModification> _webConfigModifications;

        internal SPWebApplication(XElement element, SPFarm farm) : base(element, farm) { }

        public bool IsAdministrationWebApplication { get { return this is SPAdministrationWebApplication; } }

        public SPAlternateUrlCollection AlternateUrls
        {
            // This gives only one URL, the Url attribute in the Default zone, where SharePoint
            // lists every alternate access mapping of the web application.
            get { return new SPAlternateUrlCollection(new[] { new SPAlternateUrl((string)Element.Attribute("Url"), SPUrlZone.Default) }); }
        }

        public IEnumerable<SPSite> Sites { get { return Element.Elements("Site").Select(e => new SPSite(e, null, null)).ToList(); } }

        public SPFeatureCollection Features { get { return new SPFeatureCollection(Element, this); } }

        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get
            {
                return _webConfigModifications ?? (_webConfigModifications = new Collection<SPWebConfigModification>(
                    Element.Elements("WebConfigModification").Select(e => new SPWebConfigModification((string)e.Attribute("Name"), (string)e.Attribute("Path"))
                    {
                        Owner = (string)e.Attribute("Owner"),
                        Sequence = (uint)e.Attribute("Sequence"),
                        Value = (string)e.Attribute("Value")
                    }).ToList()));
            }
        }

        public override void Update()
        {
            if (_webConfigModifications != null)
            {
                Element.Elements("WebConfigModification").Remove();
                foreach (var modification in _webConfigModifications)
                    Element.Add(new XElement("WebConfigModification", new XAttribute("Name", modification.Name), new XAttribute("Path", modification.Path),
                        new XAttribute("Owner", modification.Owner ?? string.Empty), new XAttribute("Sequence", modification.Sequence),
                        new XAttribute("Type", modification.Type), new XAttribute("Value", modification.Value)));
            }
            base.Update();
        }

        /// <summary>
        /// Writes web.config in the web application's Directory: its web.base.config with every
        /// modification now in the collection, each child node added where none matches its name.
        /// </summary>
        internal void WriteWebConfig()
        {
            var directory = Farm.ResolvePath((string)Element.Attribute("Directory"));
            if (directory == null) return;
            var document = new XmlDocument();
            document.Load(Path.Combine(directory, "web.base.config"));
            foreach (var modification in WebConfigModifications.OrderBy(m => m.Sequence))
            {
                var parent = document.SelectSingleNode(modification.Path);
                if (parent == null) throw new InvalidOperationException(string.Format("The web.config has no node at '{0}' for the modification '{1}'", modification.Path, modification.Name));
                if (parent.SelectSingleNode(modification.Name) != null) continue;
                var fragment = document.CreateDocumentFragment();
                fragment.InnerXml = modification.Value;
                parent.AppendChild(fragment);
            }
            document.Save(Path.Combine(directory, "web.config"));
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        internal SPAdministrationWebApplication(XElement element, SPFarm farm) : base(element, farm) { }

        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.WebApplications.OfType<SPAdministrationWebApplication>().FirstOrDefault(); }
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            /// <summary>
            /// Only EnsureChildNode is defined here, while SharePoint's enum also has
            /// EnsureAttribute and EnsureSection.
            /// </summary>
            EnsureChildNode
        }

        public SPWebConfigModification(string name, string xpath)
        {
            Name = name;
            Path = xpath;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }

    public abstract class SPSchedule
    {
        internal static SPSchedule Parse(XElement job)
        {
            switch ((string)job.Attribute("Schedule"))
            {
                case "OneTime": return new SPOneTimeSchedule((DateTime)job.Attribute("Time"));
                case "Daily": return new SPDailySchedule();
                default: return null;
            }
        }
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule(DateTime time) { Time = time; }
        public DateTime Time { get; set; }
    }

    public class SPDailySchedule : SPSchedule
    {
    }

    public enum SPRunningJobStatus
    {
        Initialized,
        Online,
        Running = Online,
        Paused,
        Aborted,
        Failed,
        Succeeded
    }

    public class SPJobDefinitionCollection : List<SPJobDefinition>
    {
        internal SPJobDefinitionCollection(SPService service)
            : base(service.Element.Elements("JobDefinition").Select(e => (SPJobDefinition)service.Farm.Wrap(e))) { }

        public SPJobDefinition this[Guid id] { get { return this.FirstOrDefault(j => j.Id == id); } }
    }

    /// <summary>
    /// A job of the farm file. The stand-in's timer runs it for its Duration in seconds; a job with
    /// an Error attribute fails with that message; the web.config job writes the web.config files.
    /// One-time jobs delete themselves once they have succeeded.
    /// </summary>
    public class SPJobDefinition : SPPersistedObject
    {
        internal SPJobDefinition(XElement element, SPFarm farm) : base(element, farm) { }

        public string Title { get { return (string)Element.Attribute("Title"); } }
        public bool IsDisabled { get { return (bool?)Element.Attribute("Disabled") == true; } }
        public SPSchedule Schedule { get { return SPSchedule.Parse(Element); } }

        public virtual void Execute(Guid targetInstanceId)
        {
            var service = Element.Parent;
            var run = new XElement("RunningJob", new XAttribute("JobDefinitionId", Id), new XAttribute("Status", SPRunningJobStatus.Failed));
            service.Add(run);
            try
            {
                var error = (string)Element.Attribute("Error");
                if (error != null) throw new SPException(error);
                if ((string)Element.Attribute("Kind") == "WebConfig")
                    foreach (var webApplication in Farm.WebApplications) webApplication.WriteWebConfig();
                run.SetAttributeValue("Status", SPRunningJobStatus.Succeeded);
                run.SetAttributeValue("End", DateTime.Now.AddSeconds((double?)Element.Attribute("Duration") ?? 0));
                if (Schedule is SPOneTimeSchedule) Element.Remove();
            }
            finally
            {
                Farm.Save();
            }
        }
    }

    /// <summary>A record of a job run; it reads as Running until its End time has passed.</summary>
    public class SPRunningJob
    {
        private readonly SPService _service;
        private readonly XElement _element;

        internal SPRunningJob(SPService service, XElement element)
        {
            _service = service;
            _element = element;
        }

        public Guid JobDefinitionId { get { return new Guid((string)_element.Attribute("JobDefinitionId")); } }
        public SPJobDefinition JobDefinition { get { return _service.JobDefinitions[JobDefinitionId]; } }

        public SPRunningJobStatus Status
        {
            get
            {
                var end = (DateTime?)_element.Attribute("End");
                if (end != null && end > DateTime.Now) return SPRunningJobStatus.Running;
                return (SPRunningJobStatus)Enum.Parse(typeof(SPRunningJobStatus), (string)_element.Attribute("Status"));
            }
        }
    }
}
