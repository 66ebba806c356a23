/*
 * Runs feature activation and deactivation against the test farm and checks what each leaves
 * behind: the web part gallery's files, the web.config entries written by timer jobs, the owners
 * of queued web.config modifications, and custom actions in Central Administration. Each test
 * begins with TestFarm.Open, which can take an edit of the farm XML, and TestFarm.Feature lets a
 * test change a feature's files before activation. Feature changes to web.config are read back
 * from TestFarm.WebConfig only after RunTimerJobs has run, while the modification list itself is
 * read straight from the web application.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;
using Zensalix.SharePoint.Administration;
using Zensalix.SharePoint.Administration.Util;
using Zensalix.SharePoint.StsAdmin;
using Zensalix.SharePoint.Util;

namespace Zensalix.Tests
{
    public class FeatureReceiverTests
    {
        /// <summary>
        /// The upgrade feature IDs are strings, not Guids, because they serve as InlineData
        /// attribute arguments, which must be constants, and because they are compared directly
        /// with the string Owner of each web.config modification.
        /// </summary>
        public const string AdministrationUpgradeFeature = "8819cc7c-4ad2-4cdb-ba41-8c201fa6b98a";
        public const string UpgradeFeature = "58364606-fc7a-4782-ba10-d0944f661d2e";
        /// <summary>
        /// Guid values cannot be const, so these are static readonly and appear only in code, never
        /// in attributes.
        /// </summary>
        public static readonly Guid CAExtensionsFeature = new Guid("a3c49cb3-3d62-434f-af3d-15e1dedd44bb");
        public static readonly Guid WebPartFeature = new Guid("54bd000f-7e13-45a6-b485-261ace50e910");

        public static SPWebApplication ContentWebApplication()
        {
            // Single throws unless the web service holds exactly one web application, so the test
            // farm must contain just one.
            return SPFarm.Local.Services.GetValue<SPWebService>().WebApplications.Single();
        }

        public static string RunTimerJobs()
        {
            string output;
            // The command name is passed as it is typed at the command line, with an empty
            // parameter dictionary, and its text output is handed back to the caller.
            new SmartExecuteJobDefinitionsCommand().Run("smartexecutejobdefinitions", new StringDictionary(), out output);
            return output;
        }

        /// <summary>
        /// Folder handed to TestFarm.Feature so a test can rewrite the feature's files before it is
        /// activated.
        /// </summary>
        public const string WebPartFeatureFolder = "Zensalix.Office.Server/TEMPLATE/FEATURES/ZensalixFacetedSearchWebPart";

        private static string[] GalleryFiles()
        {
            // The gallery is found by list template type rather than by title, and its file names
            // come back in item order, which the assertions compare exactly.
            return new SPSite("http://127.0.0.1:8080/").RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog).Items.Select(i => i.File.Name).ToArray();
        }

        /// <summary>The gallery has a title of another language, and a comment stands in the feature's module.</summary>
        [Fact]
        public void WebPartFeatureDeactivationRemovesItsWebPartsFromTheGallery()
        {
            // Renaming the gallery in the farm XML means that the removal checked below succeeds
            // only if the gallery is found by some means other than its English title.
            TestFarm.Open(farm => farm.Descendants("List").Single(l => (string)l.Attribute("Title") == "Web Part Gallery").SetAttributeValue("Title", "Webpartkatalog"));
            TestFarm.Feature(WebPartFeatureFolder, folder =>
            {
                var elements = Path.Combine(folder, "elements.xml");
                // Puts an XML comment before every File element of elements.xml, so anything
                // walking the module's child nodes meets a comment node ahead of the File.
                File.WriteAllText(elements, File.ReadAllText(elements).Replace("<File ", "<!-- the faceted search part --><File "));
            });
            new SPSite("http://127.0.0.1:8080/").Features.Add(WebPartFeature);
            // Activation adds the feature's .webpart beside the gallery's existing
            // MSContentEditor.dwp; after deactivation only that original file may remain.
            Assert.Equal(new[] { "MSContentEditor.dwp", "FacetedSearchWebPart.webpart" }, GalleryFiles());

            new SPSite("http://127.0.0.1:8080/").Features.Remove(WebPartFeature);

            Assert.Equal(new[] { "MSContentEditor.dwp" }, GalleryFiles());
        }

        [Theory]
        [InlineData(AdministrationUpgradeFeature)]
        [InlineData(UpgradeFeature)]
        public void AspNet35UpgradeWritesTheWebConfigEntriesAndDeactivationWithdrawsThem(string featureId)
        {
            TestFarm.Open();
            // The same checks run for both upgrade features, activated on the content web
            // application; web.config is read only after RunTimerJobs.
            ContentWebApplication().Features.Add(new Guid(featureId));
            RunTimerJobs();

            var config = XDocument.Parse(TestFarm.WebConfig);
            // The XPath must select attributes, since Cast<XAttribute> throws on any other node;
            // values come back in document order, so each expected array fixes both content and
            // order.
            Func<string, string[]> values = xpath => ((System.Collections.IEnumerable)config.XPathEvaluate(xpath)).Cast<XAttribute>().Select(a => a.Value).ToArray();
            Assert.Equal(new[] { "scriptResourceHandler", "jsonSerialization", "profileService", "authenticationService", "roleService" },
                values("//sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']//section/@name"));
            Assert.Equal(new[] { "System.Web.UI" }, values("//SafeControls/SafeControl[@TypeName='*' and contains(@Assembly, 'System.Web.Extensions')]/@Namespace"));
            Assert.Equal(new[] { "*.asmx" }, values("//httpHandlers/remove[@verb='*']/@path"));
            Assert.Equal(new[] { "*.asmx", "*_AppService.axd", "ScriptResource.axd" }, values("//httpHandlers/add/@path"));
            Assert.Equal(new[] { "ScriptModule" }, values("//httpModules/add/@name"));
            Assert.Equal(5, values("//compilation/assemblies/add/@assembly").Length);
            Assert.Equal(new[] { "System.Web.UI", "System.Web.UI.WebControls" }, values("//pages/controls/add[@tagPrefix='asp']/@namespace"));
            // local-name() is needed because bindingRedirect sits in the assembly binding
            // namespace, which a plain element name in XPath does not match.
            Assert.Equal(new[] { "3.5.0.0", "3.5.0.0" }, values("//*[local-name()='bindingRedirect']/@newVersion"));
            Assert.NotNull(config.Root.Element("system.codedom"));
            Assert.NotNull(config.Root.Element("system.webServer"));

            ContentWebApplication().Features.Remove(new Guid(featureId));
            RunTimerJobs();

            // After deactivation and a second timer run, XNode.DeepEquals requires the file to
            // match the baseline node for node, so every added entry and section must be
            // withdrawn.
            Assert.True(XNode.DeepEquals(XDocument.Parse(TestFarm.BaseWebConfig), XDocument.Parse(TestFarm.WebConfig)));
        }

        [Fact]
        public void UpgradeEntriesBelongToTheirFeatureAndTheControlsSectionToTheHelper()
        {
            TestFarm.Open();
            ContentWebApplication().Features.Add(new Guid(AdministrationUpgradeFeature));
            ContentWebApplication().Features.Add(new Guid(UpgradeFeature));
            // Both upgrade features are activated, then one is removed; the modifications read
            // next are those still queued.
            ContentWebApplication().Features.Remove(new Guid(UpgradeFeature));

            var modifications = ContentWebApplication().WebConfigModifications;
            // Entries named controls carry the helper type's assembly-qualified name as Owner,
            // while every other remaining entry carries the administration feature's ID.
            Assert.All(modifications.Where(m => m.Name == "controls"), m => Assert.Equal(typeof(SPWebConfigModificationHelper).AssemblyQualifiedName, m.Owner));
            Assert.All(modifications.Where(m => m.Name != "controls"), m => Assert.Equal(AdministrationUpgradeFeature, m.Owner));
            Assert.Equal(24, modifications.Count(m => m.Owner == AdministrationUpgradeFeature));
            // Names are matched exactly as stored, including their relative steps and predicates,
            // together with the Path they apply under.
            Assert.Contains(modifications, m => m.Name == "../httpHandlers[0=0]/remove[@verb='*' and @path='*.asmx']" && m.Path == "configuration/system.web/httpHandlers");
            Assert.Contains(modifications, m => m.Name == "sectionGroup[@name='webServices']"
                && m.Path == "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']");
        }

        [Fact]
        public void RemoveTakesOutTheEntryAnAddWithTheSameArgumentsQueued()
        {
            TestFarm.Open();
            // The second argument is the owner string that the assertion below looks for.
            var helper = new SPWebConfigModificationHelper(ContentWebApplication(), "zensalix.test");
            helper.ModifyAppSetting("zensalix.theme", "Dark", SPWebConfigModificationType.Add);
            // A Remove with the same key and value as a pending Add must cancel it, leaving
            // nothing owned by this helper's owner string.
            helper.ModifyAppSetting("zensalix.theme", "Dark", SPWebConfigModificationType.Remove);
            Assert.DoesNotContain(ContentWebApplication().WebConfigModifications, m => m.Owner == "zensalix.test");
        }

        [Fact]
        public void CentralAdministrationExtensionsAreRefusedOnAContentWebApplication()
        {
            TestFarm.Open();
            // Activation on the content web application must throw, and the message is checked
            // word for word.
            var error = Assert.Throws<InvalidOperationException>(() => ContentWebApplication().Features.Add(CAExtensionsFeature));
            Assert.Equal("The Central Administration Extensions Feature can only be activated on the Web Application hosting Central Administration", error.Message);
        }

        [Fact]
        public void CentralAdministrationExtensionsActivateTheCustomActionsOnTheCentralAdministrationRootWebOnly()
        {
            TestFarm.Open();
            SPAdministrationWebApplication.Local.Features.Add(CAExtensionsFeature);
            // Only the first site collection of the Central Administration application gets the
            // custom actions feature on its root web; the second stays without it.
            Assert.Equal(new[] { true, false }, SPAdministrationWebApplication.Local.Sites.Select(s => s.RootWeb.Features.IsActivated(Config.CentralAdminCustomActionsFeatureID)));

            SPAdministrationWebApplication.Local.Features.Remove(CAExtensionsFeature);
            // Deactivation takes the custom actions feature off the first root web again.
            Assert.Equal(new[] { false, false }, SPAdministrationWebApplication.Local.Sites.Select(s => s.RootWeb.Features.IsActivated(Config.CentralAdminCustomActionsFeatureID)));
        }
    }
}
