/*
 * Extends a SharePoint web application's web.config with ASP.NET 3.5 AJAX and LINQ settings when
 * the feature is activated, and takes them back out when it is deactivated. Activation builds one
 * SPWebConfigModificationHelper for the web application and queues changes through it in a fixed
 * sequence: section groups and sections, a safe control, HTTP handlers and module, compilation
 * assemblies, tag prefixes, binding redirects, then raw system.codedom and system.webServer
 * blocks. It then saves once at the end. Deactivation does not replay that sequence; it asks a
 * fresh helper to drop the modifications it owns and saves. Each Add* method takes the
 * modification type as a parameter, although activation only passes Add.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Reflection;
using System.Web.Handlers;
using System.Web;
using Zensalix.SharePoint.Administration.Util;
using SPWebConfigModificationType = Zensalix.SharePoint.Util.SPWebConfigModificationType;
using WebConfigEntryActionType = Zensalix.SharePoint.Util.WebConfigEntryActionType;

namespace Zensalix.SharePoint.ASPNet35Upgrade
{
	public class ASPNet35UpgradeFeatureReceiver : BaseFeatureReceiver<SPWebApplication>
	{
		/// <summary>
		/// Each assembly is found through typeof on a type it contains, so the entries refer to the
		/// assembly loaded by this process rather than a typed-in name.
		/// </summary>
		private readonly Assembly SystemWebExtensionsAssembly = typeof(System.Web.UI.ScriptManager).Assembly;
		private readonly Assembly SystemCoreAssembly = typeof(System.Action).Assembly;
		private readonly Assembly SystemXmlLinqAssembly = typeof(System.Xml.Linq.XObject).Assembly;
		private readonly Assembly SystemDataDataSetExtensionsAssembly = typeof(System.Data.DataRowComparer).Assembly;

		public override void FeatureActivated(SPWebApplication webApp, SPFeatureReceiverProperties properties)
		{
			SPWebConfigModificationHelper helper = new SPWebConfigModificationHelper(webApp, properties);
			AddModifications(helper);
			// One final save after everything is queued; the section-group step also saves partway
			// through.
			helper.SaveChanges();
		}

		public override void FeatureDeactivating(SPWebApplication webApp, SPFeatureReceiverProperties properties)
		{
			SPWebConfigModificationHelper helper = new SPWebConfigModificationHelper(webApp, properties);
			// Removes what the helper owns instead of reversing AddModifications step by step, so
			// this path does not depend on the order used at activation.
			helper.RemoveAllOwnedModifications();
			helper.SaveChanges();
		}

		private void AddModifications(SPWebConfigModificationHelper webConfig)
		{
			// Every step below receives this same value, so they all take the same Add or Remove
			// path, such as the early return in AddSectionGroupModifications.
			SPWebConfigModificationType type = SPWebConfigModificationType.Add;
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
			webConfig.ModifyDependentAssembly("System.Web.Extensions","31bf3856ad364e35","1.0.0.0-1.1.0.0","3.5.0.0",type);
			webConfig.ModifyDependentAssembly("System.Web.Extensions.Design","31bf3856ad364e35","1.0.0.0-1.1.0.0","3.5.0.0",type);
		}

		private void AddSectionGroupModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
		{
			var systemWebExtensions = new SectionGroup<System.Web.Configuration.SystemWebExtensionsSectionGroup> { Name = "system.web.extensions" };
			webConfig.ModifySectionGroup(systemWebExtensions, type);
			// On Remove, only the top system.web.extensions group is touched and its children are
			// skipped. On Add, each group is saved before any entry that names it as Parent is
			// queued.
			if (type == SPWebConfigModificationType.Remove) return;
			webConfig.SaveChanges();

			var scripting = new SectionGroup<System.Web.Configuration.ScriptingSectionGroup>
			{
			    Name = "scripting",
			    Parent = systemWebExtensions
			};
			webConfig.ModifySectionGroup(scripting, type);
			webConfig.SaveChanges();

			// scriptResourceHandler sits under scripting and may be defined from machine down to
			// application level.
			var scriptResourceHandler = new Section<System.Web.Configuration.ScriptingScriptResourceHandlerSection>
			{
			    Name = "scriptResourceHandler",
			    Parent = scripting,
			    RequirePermission = false,
			    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
			};
			webConfig.ModifySection(scriptResourceHandler, type);
			var webServices = new SectionGroup<System.Web.Configuration.ScriptingWebServicesSectionGroup> { Name = "webServices", Parent = scripting };
			webConfig.ModifySectionGroup(webServices, type);
			webConfig.SaveChanges();

			// jsonSerialization is the only section here allowed Everywhere; the three service
			// sections below are limited to MachineToApplication.
			var jsonSerialization = new Section<System.Web.Configuration.ScriptingJsonSerializationSection>
			{
			    Name = "jsonSerialization",
			    Parent = webServices,
			    RequirePermission = false,
			    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.Everywhere
			};
			webConfig.ModifySection(jsonSerialization, type);

			var profileService = new Section<System.Web.Configuration.ScriptingProfileServiceSection>
			{
			    Name = "profileService",
			    Parent = webServices,
			    RequirePermission = false,
			    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
			};
			webConfig.ModifySection(profileService, type);

			var authenticationService = new Section<System.Web.Configuration.ScriptingAuthenticationServiceSection>
			{
			    Name = "authenticationService",
			    Parent = webServices,
			    RequirePermission = false,
			    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
			};
			webConfig.ModifySection(authenticationService, type);

			var roleService = new Section<System.Web.Configuration.ScriptingRoleServiceSection>
			{
			    Name = "roleService",
			    Parent = webServices,
			    RequirePermission = false,
			    AllowDefinition = System.Configuration.ConfigurationAllowDefinition.MachineToApplication
			};
			webConfig.ModifySection(roleService, type);
		}

		private void AddHttpHandlerModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
		{
			// Removes the existing *.asmx handler for all verbs first, with no type, so the
			// ScriptHandlerFactory entry below takes over that path.
			var asmxHandler = new System.Web.Configuration.HttpHandlerAction("*.asmx", null, "*");
			webConfig.ModifyHttpHandler(asmxHandler, WebConfigEntryActionType.Remove, type);

			var scriptHandler = new System.Web.Configuration.HttpHandlerAction("*.asmx", "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31BF3856AD364E35", "*");
				webConfig.ModifyHttpHandler(scriptHandler,WebConfigEntryActionType.Add, type);

			// The same HttpHandlerAction instance is reused with only Path changed, so the
			// *_AppService.axd entry gets the same factory type and the * verb.
			scriptHandler.Path = "*_AppService.axd";
				webConfig.ModifyHttpHandler(scriptHandler,WebConfigEntryActionType.Add, type);

			// ScriptResource.axd answers only GET and HEAD, and its type name is taken from the
			// loaded ScriptResourceHandler type.
			var scriptResourceHandler = new System.Web.Configuration.HttpHandlerAction("ScriptResource.axd", typeof(ScriptResourceHandler).AssemblyQualifiedName, "GET,HEAD");
				webConfig.ModifyHttpHandler(scriptResourceHandler,WebConfigEntryActionType.Add, type);
		}

		private void AddAssemblyModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
		{
			// Adds the four LINQ and AJAX assemblies held in the fields to the compilation
			// assemblies.
			webConfig.ModifyCompilationAssembly(SystemCoreAssembly, type);
			webConfig.ModifyCompilationAssembly(SystemWebExtensionsAssembly, type);
			webConfig.ModifyCompilationAssembly(SystemXmlLinqAssembly, type);
			webConfig.ModifyCompilationAssembly(SystemDataDataSetExtensionsAssembly, type);
		}

		private void AddControls(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
		{
			// The controls section is ensured first because both calls below add entries into it;
			// both register the asp prefix for namespaces in System.Web.Extensions.
			webConfig.EnsureControlsSection();
			webConfig.ModifyControl(
				"asp",
						"System.Web.UI",
						SystemWebExtensionsAssembly,
						type);
			webConfig.ModifyControl(
				"asp",
						"System.Web.UI.WebControls",
						SystemWebExtensionsAssembly,
						type);
		}

		private void AddRootLevelModifications(SPWebConfigModificationHelper webConfig, SPWebConfigModificationType type)
		{
			// Sets the C# CodeDOM compiler to CompilerVersion v3.5 with warning level 4, and
			// warnings are not treated as errors.
			var codeDom = @"<system.codedom>
    <compilers>
      <compiler language=""c#;cs;csharp"" extension="".cs"" type=""Microsoft.CSharp.CSharpCodeProvider,System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" warningLevel=""4"">
        <providerOption name=""CompilerVersion"" value=""v3.5"" />
        <providerOption name=""WarnAsError"" value=""false"" />
      </compiler>
    </compilers>
  </system.codedom>";
			// For IIS integrated mode, each module and handler is removed by name before it is
			// added, so an inherited entry with the same name does not clash with the new one.
			// Validation of integrated-mode configuration is also turned off.
			var webServer = @"<system.webServer>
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
  </system.webServer>";
			// Both blocks are passed whole, keyed by their root element names.
			webConfig.ModifyRootSection("system.codedom", codeDom, type);
			webConfig.ModifyRootSection("system.webServer", webServer, type);
		}
	}
}
