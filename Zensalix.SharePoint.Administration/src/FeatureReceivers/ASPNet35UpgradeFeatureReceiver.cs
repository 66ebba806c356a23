/*
 * Configures a SharePoint web application to run ASP.NET 3.5 AJAX (System.Web.Extensions 3.5) by
 * editing its web.config through SPWebConfigModificationHelper. Activation runs AddModifications,
 * which calls the Add* helpers in a fixed order with the same modification type, then commits
 * everything with one SaveChanges call. Deactivation does not replay those helpers with a Remove
 * type; it calls RemoveAllOwnedModifications on the helper and then saves. The four readonly
 * Assembly fields are shared by the compilation, safe-control and controls steps.
 */
using System.Reflection;
using System.Web.Configuration;
using System.Web.Handlers;
using System.Web.UI;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.Administration.Util;
using SPWebConfigModificationType = Zensalix.SharePoint.Util.SPWebConfigModificationType;
using WebConfigEntryActionType = Zensalix.SharePoint.Util.WebConfigEntryActionType;
using System;
using System.Data;
namespace Zensalix.SharePoint.Administration.FeatureReceivers
{
    /// <summary>
    /// The SPWebApplication type argument is why both overrides receive the web application as
    /// their first parameter.
    /// </summary>
    public class ASPNet35UpgradeFeatureReceiver : BaseFeatureReceiver<SPWebApplication>
    {
        /// <summary>
        /// Each assembly is taken from a type it defines, so references built from these fields
        /// carry the identity of the assembly actually loaded rather than a hand-typed name.
        /// </summary>
        private readonly Assembly SystemWebExtensionsAssembly = typeof(ScriptManager).Assembly;
        private readonly Assembly SystemCoreAssembly = typeof(Action).Assembly;
        private readonly Assembly SystemXmlLinqAssembly = typeof(XObject).Assembly;
        private readonly Assembly SystemDataDataSetExtensionsAssembly = typeof(DataRowComparer).Assembly;

        /// <summary>
        /// Modifications are only queued on the helper; the single SaveChanges call at the end
        /// commits them together.
        /// </summary>
        public override void FeatureActivated(SPWebApplication webApp, SPFeatureReceiverProperties properties)
        {
            var webConfig = new SPWebConfigModificationHelper(webApp, properties);
            AddModifications(webConfig);
            webConfig.SaveChanges();
        }

        /// <summary>
        /// Removal goes through RemoveAllOwnedModifications instead of a Remove pass over
        /// AddModifications, so the entries to delete need not be rebuilt here.
        /// </summary>
        public override void FeatureDeactivating(SPWebApplication webApp, SPFeatureReceiverProperties properties)
        {
            var webConfig = new SPWebConfigModificationHelper(webApp, properties);
            webConfig.RemoveAllOwnedModifications();
            webConfig.SaveChanges();
        }

        /// <summary>
        /// Every step receives Add here, so the Remove branch in AddSectionGroupModifications is
        /// not reached from this path.
        /// </summary>
        private void AddModifications(SPWebConfigModificationHelper webConfig)
        {
            var type = SPWebConfigModificationType.Add;

            AddSectionGroupModifications(webConfig, type);
            webConfig.ModifySafeControl(SystemWebExtensionsAssembly, "System.Web.UI", "*", true, type);
            AddHttpHandlerModifications(webConfig, type);
            webConfig.ModifyHttpModule<ScriptModule>("ScriptModule", WebConfigEntryActionType.Add, type);
            AddAssemblyModifications(webConfig, type);
            AddControls(webConfig, type);
            AddDependentAssemblies(webConfig, type);
            AddRootLevelModifications(webConfig, type);
        }

        private void AddDependentAssemblies(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
        {
            webConfig.ModifyDependentAssembly(
                assemblyName     : "System.Web.Extensions",
                publicKeyToken   : "31bf3856ad364e35",
                oldVersionRange  : "1.0.0.0-1.1.0.0",
                fullNewVersion   : "3.5.0.0",
                type             : type);

            webConfig.ModifyDependentAssembly(
                assemblyName     : "System.Web.Extensions.Design",
                publicKeyToken   : "31bf3856ad364e35",
                oldVersionRange  : "1.0.0.0-1.1.0.0",
                fullNewVersion   : "3.5.0.0",
                type             : type);
        }

        /// <summary>
        /// Builds the configSections tree system.web.extensions &gt; scripting &gt;
        /// (scriptResourceHandler, webServices &gt; jsonSerialization, profileService,
        /// authenticationService, roleService). Each child points at its parent object through
        /// Parent.
        /// </summary>
        private void AddSectionGroupModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
        {
            var systemWebExtensionsGroup = new SectionGroup<SystemWebExtensionsSectionGroup>
                {
                    Name = "system.web.extensions",
                }
                    ;
            webConfig.ModifySectionGroup(systemWebExtensionsGroup, type);

            // For removal only the top-level group is passed; the nested groups and sections are
            // created and modified only when adding.
            if (type == SPWebConfigModificationType.Remove)
                return;

            var scriptingGroup = new SectionGroup<ScriptingSectionGroup>
                {
                    Name = "scripting",
                    Parent = systemWebExtensionsGroup
                };
            webConfig.ModifySectionGroup(scriptingGroup, type);

            var scriptResourceHandlerSection = new Section<ScriptingScriptResourceHandlerSection>
                {
                    Name = "scriptResourceHandler",
                    Parent = scriptingGroup,
                    RequirePermission = false,
                    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
                };
            webConfig.ModifySection(scriptResourceHandlerSection, type);

            var webServicesGroup = new SectionGroup<ScriptingWebServicesSectionGroup>
                            {
                                Name = "webServices",
                                Parent = scriptingGroup
                            };
            webConfig.ModifySectionGroup(webServicesGroup, type);

            // jsonSerialization uses Everywhere, so it can be set at any configuration level. The
            // other sections use MachineToApplication, which limits them to machine and
            // application level files.
            var jsonSerializationSection = new Section<ScriptingJsonSerializationSection>
                {
                    Name = "jsonSerialization",
                    Parent = webServicesGroup,
                    RequirePermission = false,
                    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.Everywhere
                };
            webConfig.ModifySection(jsonSerializationSection, type);

            var profileServiceSection = new Section<ScriptingProfileServiceSection>
                {
                    Name = "profileService",
                    Parent = webServicesGroup,
                    RequirePermission = false,
                    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
                };
            webConfig.ModifySection(profileServiceSection, type);

            var authenticationServiceSection = new Section<ScriptingAuthenticationServiceSection>
                {
                    Name = "authenticationService",
                    Parent = webServicesGroup,
                    RequirePermission = false,
                    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
                };
            webConfig.ModifySection(authenticationServiceSection, type);

            var roleServiceSection = new Section<ScriptingRoleServiceSection>
                {
                    Name = "roleService",
                    Parent = webServicesGroup,
                    RequirePermission = false,
                    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
                };
            webConfig.ModifySection(roleServiceSection, type);
        }

        private void AddHttpHandlerModifications(
            SPWebConfigModificationHelper webConfig,
            SPWebConfigModificationType type)
        {
            // Remove net 2.0 asmx default handler
            var asmxHandler = new HttpHandlerAction("*.asmx", null, "*");

            // The Remove entry for *.asmx comes before the Add for the same path, so the script
            // handler factory replaces the default handler instead of sitting beside it.
            webConfig.ModifyHttpHandler(
                handler: asmxHandler,
                actionType: WebConfigEntryActionType.Remove,
                type: type);

            var scriptHandler = new HttpHandlerAction(
                "*.asmx",
                "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35",
                "*");

            webConfig.ModifyHttpHandler(
                handler: scriptHandler,
                actionType: WebConfigEntryActionType.Add,
                type: type);

            // The same handler object is reused with only its path changed, so the
            // *_AppService.axd entry gets the same factory type and verb "*".
            scriptHandler.Path = "*_AppService.axd";

            webConfig.ModifyHttpHandler(
                handler: scriptHandler,
                actionType: WebConfigEntryActionType.Add,
                type: type);


            // The handler type name comes from typeof, so it matches the loaded
            // System.Web.Extensions. Its verbs are limited to GET and HEAD.
            var scriptResourceHandler = new HttpHandlerAction(
                "ScriptResource.axd",
                typeof(ScriptResourceHandler).AssemblyQualifiedName,
                "GET,HEAD");

            webConfig.ModifyHttpHandler(
                handler: scriptResourceHandler,
                actionType: WebConfigEntryActionType.Add,
                type: type);

        }

        private void AddAssemblyModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
        {
            // Each call adds one compilation assembly reference, built from the Assembly fields
            // declared above.
            webConfig.ModifyCompilationAssembly(
                assemblyRef: SystemCoreAssembly,
                type: type);

            webConfig.ModifyCompilationAssembly(
                assemblyRef: SystemWebExtensionsAssembly,
                type: type);

            webConfig.ModifyCompilationAssembly(
                assemblyRef: SystemXmlLinqAssembly,
                type: type);

            webConfig.ModifyCompilationAssembly(
                assemblyRef: SystemDataDataSetExtensionsAssembly,
                type: type);
        }

        private void AddControls(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
        {
            // Called before the ModifyControl calls, which add entries inside the controls
            // section.
            webConfig.EnsureControlsSection();

            // Both registrations use the prefix "asp" with System.Web.Extensions as the assembly.
            // This lets the AJAX controls in System.Web.UI and System.Web.UI.WebControls be used
            // with the same tag prefix as the built-in controls.
            webConfig.ModifyControl(
                tagPrefix: "asp",
                @namespace: typeof(ScriptManager).Namespace,
                assemblyRef: SystemWebExtensionsAssembly,
                type: type);

            webConfig.ModifyControl(
                tagPrefix: "asp",
                @namespace: "System.Web.UI.WebControls",
                assemblyRef: SystemWebExtensionsAssembly,
                type: type);
        }

        private void AddRootLevelModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
        {
            // Root-level sections are written as whole XML blocks. This one makes the C# CodeDOM
            // provider compile with CompilerVersion v3.5, warning level 4, and warnings not
            // treated as errors.
            webConfig.ModifyRootSection("system.codedom", @"<system.codedom>
    <compilers>
      <compiler language=""c#;cs;csharp"" extension="".cs"" type=""Microsoft.CSharp.CSharpCodeProvider,System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" warningLevel=""4"">
        <providerOption name=""CompilerVersion"" value=""v3.5"" />
        <providerOption name=""WarnAsError"" value=""false"" />
      </compiler>
    </compilers>
  </system.codedom>", type);

            // The IIS integrated-pipeline copy of the module and handlers set up earlier for
            // system.web. validateIntegratedModeConfiguration="false" lets the system.web entries
            // stay without IIS rejecting them. Each name is removed before it is added, so an
            // inherited entry with the same name is replaced rather than duplicated. The
            // preCondition values limit the module to managed requests and the handlers to
            // integrated mode.
            webConfig.ModifyRootSection("system.webServer", @"<system.webServer>
    <validation validateIntegratedModeConfiguration=""false"" />
    <modules>
      <remove name=""ScriptModule"" />
      <add name=""ScriptModule"" preCondition=""managedHandler"" type=""System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35"" />
    </modules>
    <handlers>
      <remove name=""WebServiceHandlerFactory-Integrated"" />
      <remove name=""ScriptHandlerFactory"" />
      <remove name=""ScriptHandlerFactoryAppServices"" />
      <remove name=""ScriptResource"" />
      <add name=""ScriptHandlerFactory"" verb=""*"" path=""*.asmx"" preCondition=""integratedMode"" type=""System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35"" />
      <add name=""ScriptHandlerFactoryAppServices"" verb=""*"" path=""*_AppService.axd"" preCondition=""integratedMode"" type=""System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35"" />
      <add name=""ScriptResource"" verb=""GET,HEAD"" path=""ScriptResource.axd"" preCondition=""integratedMode"" type=""System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35"" />
    </handlers>
  </system.webServer>", type);
        }
    }
}
