// Stand-in for SharePoint's site collections, webs, users and request context (not SharePoint):
// each is a view of an element of the farm file (see Administration/SPFarm.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPUserToken
    {
        internal SPUserToken(string loginName) { LoginName = loginName; }

        internal string LoginName { get; private set; }

        public bool CompareUser(SPUserToken userTokenCheck)
        {
            return userTokenCheck != null && string.Equals(LoginName, userTokenCheck.LoginName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SPUser
    {
        internal const string SystemLogin = "SHAREPOINT\\system";

        internal SPUser(string loginName, string name, bool isSiteAdmin)
        {
            LoginName = loginName;
            Name = name;
            IsSiteAdmin = isSiteAdmin;
        }

        public string LoginName { get; private set; }
        public string Name { get; private set; }
        public bool IsSiteAdmin { get; private set; }
        public SPUserToken UserToken { get { return new SPUserToken(LoginName); } }
    }

    public class SPGroup
    {
        internal SPGroup(XElement element)
        {
            ID = (int)element.Attribute("Id");
            Name = (string)element.Attribute("Name");
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static bool _elevated;

        static SPSecurity() { CatchAccessDeniedException = true; }

        public static bool CatchAccessDeniedException { get; set; }

        internal static bool IsElevated { get { return _elevated; } }

        /// <summary>Sites opened while the code runs are opened as the system account.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            var wasElevated = _elevated;
            // Only this thread's flag changes here; SharePoint also runs the delegate under the
            // process identity.
            _elevated = true;
            try
            {
                secureCode();
            }
            finally
            {
                _elevated = wasElevated;
            }
        }
    }

    /// <summary>
    /// The site and web the request's URL names, as the user asked for it (a subsite's
    /// /_layouts/ page runs in that subsite); /_admin/ pages are Central Administration's.
    /// </summary>
    public class SPContext
    {
        private SPContext(string path)
        {
            var central = path.StartsWith("/_admin/", StringComparison.OrdinalIgnoreCase);
            var webApplication = SPFarm.Local.WebApplications.First(w => w.IsAdministrationWebApplication == central);
            Site = new SPSite(webApplication.AlternateUrls[0].IncomingUrl.TrimEnd('/') + path);
            Web = Site.OpenWeb();
        }

        public static SPContext Current
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) return null;
                var context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null) http.Items[typeof(SPContext)] = context = new SPContext(http.Request.RawUrl.Split('?')[0]);
                return context;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public class SPSite : IDisposable
    {
        private readonly string _requestUrl;
        private SPWeb _rootWeb;

        /// <summary>Opens the site collection that holds the URL, as the current user.</summary>
        public SPSite(string requestUrl) : this(Find(requestUrl), requestUrl, null) { }

        public SPSite(Guid id) : this(id, null) { }

        public SPSite(Guid id, SPUserToken userToken) : this(Find(id), null, userToken) { }

        internal SPSite(XElement element, string requestUrl, SPUserToken userToken)
        {
            Element = element;
            _requestUrl = requestUrl ?? Url;
            UserToken = userToken ?? new SPUserToken(SPSecurity.IsElevated ? SPUser.SystemLogin : Xml.Farm(element).CurrentUser);
        }

        internal XElement Element { get; private set; }
        public Guid ID { get { return Xml.Id(Element); } }
        public string Url { get { return (string)Element.Element("Web").Attribute("Url"); } }
        public SPUserToken UserToken { get; private set; }
        public SPUser SystemAccount { get { return new SPUser(SPUser.SystemLogin, "System Account", true); } }
        public SPWeb RootWeb { get { return _rootWeb ?? (_rootWeb = new SPWeb(this, Element.Element("Web"))); } }
        public IEnumerable<SPWeb> AllWebs { get { return Element.Descendants("Web").Select(e => new SPWeb(this, e)).ToList(); } }
        public SPWebApplication WebApplication { get { return (SPWebApplication)Xml.Farm(Element).Wrap(Element.Parent); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(Element, this); } }

        internal SPUser User
        {
            get
            {
                if (UserToken.CompareUser(SystemAccount.UserToken)) return SystemAccount;
                var user = Element.Elements("User").FirstOrDefault(u => UserToken.CompareUser(new SPUserToken((string)u.Attribute("Login"))));
                return user == null
                    ? new SPUser(UserToken.LoginName, UserToken.LoginName, false)
                    : new SPUser((string)user.Attribute("Login"), (string)user.Attribute("Name"), (bool?)user.Attribute("SiteAdmin") == true);
            }
        }

        /// <summary>The deepest web that holds the URL this site was opened with.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, Element.Descendants("Web").Where(e => Xml.IsUnder(_requestUrl, (string)e.Attribute("Url")))
                .OrderByDescending(e => ((string)e.Attribute("Url")).Length).First());
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            var web = Element.Descendants("Web").FirstOrDefault(e => Xml.Id(e) == gWebId);
            if (web == null) throw new FileNotFoundException(string.Format("There is no web with the id {0} in the site collection {1}.", gWebId, Url));
            return new SPWeb(this, web);
        }

        public void Dispose()
        {
            // Nothing to release: the farm file holds the data.
        }

        private static XElement Find(Guid id)
        {
            var site = SPFarm.Local.Element.Descendants("Site").FirstOrDefault(e => Xml.Id(e) == id);
            if (site == null) throw new FileNotFoundException(string.Format("The site with the id {0} could not be found.", id));
            return site;
        }

        private static XElement Find(string requestUrl)
        {
            new Uri(requestUrl, UriKind.Absolute);
            var site = SPFarm.Local.Element.Descendants("Site").Where(e => Xml.IsUnder(requestUrl, (string)e.Element("Web").Attribute("Url")))
                .OrderByDescending(e => ((string)e.Element("Web").Attribute("Url")).Length).FirstOrDefault();
            if (site == null) throw new FileNotFoundException(string.Format("The Web application at {0} could not be found. Verify that you have typed the URL correctly.", requestUrl));
            return site;
        }
    }

    public class SPWeb : IDisposable
    {
        private Hashtable _allProperties;
        private SPPropertyBag _properties;

        internal SPWeb(SPSite site, XElement element)
        {
            Site = site;
            Element = element;
        }

        internal XElement Element { get; private set; }
        public SPSite Site { get; private set; }
        public Guid ID { get { return Xml.Id(Element); } }
        public string Url { get { return (string)Element.Attribute("Url"); } }
        public string Title { get { return (string)Element.Attribute("Title"); } }
        public string WebTemplate { get { return (string)Element.Attribute("Template"); } }
        public bool IsRootWeb { get { return Element.Parent == Site.Element; } }
        /// <summary>
        /// The value is only stored here and Update never checks it; SharePoint refuses updates
        /// made during a GET request unless it is true.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }
        public SPUser CurrentUser { get { return Site.User; } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }

        /// <summary>The gallery of the template, found by its template whatever its title.</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            return Lists.Find(l => l.IsTemplate(typeCatalog)) ?? throw new ArgumentException("Value does not fall within the expected range.");
        }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(Element, this); } }
        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(this); } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(Element); } }
        public IList<SPGroup> AssociatedGroups { get { return Element.Elements("Group").Select(e => new SPGroup(e)).ToList(); } }

        public Hashtable AllProperties { get { return _allProperties ?? (_allProperties = Xml.ReadBag(Element, "Property")); } }
        public SPPropertyBag Properties { get { return _properties ?? (_properties = new SPPropertyBag(Element)); } }

        public void Update()
        {
            Xml.WriteBag(Element, "Property", AllProperties);
            Xml.Farm(Element).Save();
        }

        public void Dispose()
        {
            // Nothing to release: the farm file holds the data.
        }
    }

    /// <summary>The web's older property bag, kept apart from AllProperties and saved by its own Update.</summary>
    public class SPPropertyBag : StringDictionary
    {
        private readonly XElement _web;

        internal SPPropertyBag(XElement web)
        {
            _web = web;
            foreach (DictionaryEntry entry in Xml.ReadBag(web, "LegacyProperty")) Add((string)entry.Key, (string)entry.Value);
        }

        public void Update()
        {
            Xml.WriteBag(_web, "LegacyProperty", this);
            Xml.Farm(_web).Save();
        }
    }
}
