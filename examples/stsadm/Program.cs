// The host's part of stsadm.exe for the SharePoint stand-in (README.md): dispatches -o <command>
// to the ISPStsadmCommand that a CONFIG/stsadmcommands.*.xml file of the hive registers, answers
// -help <command>, and does stsadm's own activatefeature and deactivatefeature.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;

public static class Program
{
    public static int Main(string[] args)
    {
        // StringDictionary keys are case-insensitive, and a missing key reads as null.
        var arguments = new StringDictionary();
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("-")) continue;
            // A switch takes the next word as its value unless that word starts with "-". Example:
            // "-o addsolution -filename a.wsp -force" gives o=addsolution, filename=a.wsp and
            // force="". Words that do not follow a switch are skipped.
            var hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
            arguments[args[i].Substring(1)] = hasValue ? args[++i] : string.Empty;
        }
        // Without a farm file setting the tool stops with exit code 1 before doing anything.
        if (Environment.GetEnvironmentVariable(SPFarm.FarmSetting) == null)
        {
            Console.WriteLine("Set {0} to the farm file, e.g. a copy of examples/farm/farm.xml.", SPFarm.FarmSetting);
            return 1;
        }
        // When no hive list is set, it becomes every Zensalix.* folder beside Zensalix.sln, joined
        // by the path separator. It is set for this process so that SPFarm and the command lookup
        // below both read it.
        if (Environment.GetEnvironmentVariable(SPFarm.HiveSetting) == null)
            Environment.SetEnvironmentVariable(SPFarm.HiveSetting, string.Join(Path.PathSeparator.ToString(), PartFolders()));

        // A value for -o is used before one for -help, so with both switches given the command
        // runs.
        var command = arguments["o"] ?? arguments["help"];
        if (command == null)
        {
            Console.WriteLine("Usage:\n\tstsadm.exe -o <operation> [<parameters>]\n\tstsadm.exe -help <operation>");
            return 1;
        }
        try
        {
            // These two operations are handled here and need no registration file.
            if (command == "activatefeature" || command == "deactivatefeature")
                return ToggleFeature(command == "activatefeature", arguments);

            // Hive roots are searched in list order, with every stsadmcommands.*.xml file in each
            // CONFIG folder. The first command element whose name matches wins, so a duplicate
            // name found later is ignored.
            var registered = Environment.GetEnvironmentVariable(SPFarm.HiveSetting).Split(Path.PathSeparator)
                .Select(root => Path.Combine(root, "CONFIG")).Where(Directory.Exists)
                .SelectMany(config => Directory.GetFiles(config, "stsadmcommands.*.xml"))
                .SelectMany(file => XDocument.Load(file).Root.Elements("command"))
                .FirstOrDefault(c => (string)c.Attribute("name") == command);
            if (registered == null)
            {
                Console.WriteLine("Command line error. The operation {0} is not registered.", command);
                return 1;
            }
            // With throwOnError true, an unresolved class name throws, and the catch below prints
            // the message and returns 1. The type needs a public parameterless constructor.
            var handler = (ISPStsadmCommand)Activator.CreateInstance(Type.GetType((string)registered.Attribute("class"), true));
            // This is reached only with -help, which prints the command's help without running it.
            if (arguments["o"] == null)
            {
                Console.WriteLine("stsadm.exe -o {0}\n\t{1}", command, handler.GetHelpMessage(command));
                return 0;
            }
            string output;
            var result = handler.Run(command, arguments, out output);
            // Empty output prints the standard success line, and the handler's return value
            // becomes the exit code.
            Console.WriteLine(string.IsNullOrEmpty(output) ? "Operation completed successfully." : output);
            return result;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }
    }

    /// <summary>Activates or deactivates the feature named by -name or -id at the scope -url names.</summary>
    private static int ToggleFeature(bool activate, StringDictionary arguments)
    {
        var definitions = SPFarm.Local.FeatureDefinitions;
        // A value for -id is used before -name. With neither, the name lookup gets the empty
        // string.
        var definition = arguments["id"] != null ? definitions[new Guid(arguments["id"])] : definitions[arguments["name"] ?? string.Empty];
        if (definition == null) throw new ArgumentException("Feature '" + (arguments["id"] ?? arguments["name"]) + "' is not installed in this farm.");

        SPFeatureCollection features;
        var site = arguments["url"] == null ? null : new SPSite(arguments["url"]);
        switch (definition.Scope)
        {
            case SPFeatureScope.WebApplication: features = site.WebApplication.Features; break;
            case SPFeatureScope.Site: features = site.Features; break;
            // For Web scope the feature is added to or removed from the web that OpenWeb gives for
            // the URL.
            case SPFeatureScope.Web: features = site.OpenWeb().Features; break;
            default: throw new ArgumentException("Farm features are not kept by the stand-in farm.");
        }
        if (activate) features.Add(definition.Id);
        else features.Remove(definition.Id);
        Console.WriteLine("Operation completed successfully.");
        return 0;
    }

    private static string[] PartFolders()
    {
        var directory = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(directory, "Zensalix.sln"))) directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
        return Directory.GetDirectories(directory, "Zensalix.*");
    }
}
