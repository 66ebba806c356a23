using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zensalix.Tests
{
    /// <summary>
    /// A fresh copy of the sample farm (examples/farm) for each test, with the parts' folders as
    /// the hive, pointed at by the stand-in's settings as a user would point them.
    /// </summary>
    public static class TestFarm
    {
        public static readonly string Root = FindRoot();

        public static string Directory { get; private set; }
        public static string FarmFile { get { return Path.Combine(Directory, "farm.xml"); } }

        /// <summary>Copies the sample farm, lets the test change its XML, then opens it.</summary>
        public static SPFarm Open(Action<XElement> edit = null)
        {
            Directory = Path.Combine(Path.GetTempPath(), "zensalix-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, "examples", "farm"), Directory);
            if (edit != null)
            {
                var farm = XDocument.Load(FarmFile);
                edit(farm.Root);
                farm.Save(FarmFile);
            }
            Environment.SetEnvironmentVariable(SPFarm.FarmSetting, FarmFile);
            Environment.SetEnvironmentVariable(SPFarm.HiveSetting, string.Join(Path.PathSeparator.ToString(),
                System.IO.Directory.GetDirectories(Root, "Zensalix.*")));
            return SPFarm.Local;
        }

        /// <summary>
        /// A copy of a part's feature folder, changed by the test, in a hive root of the test's own
        /// listed ahead of the parts' folders, so the copy is the one the farm finds.
        /// </summary>
        public static void Feature(string partFeatureFolder, Action<string> edit)
        {
            var hive = Path.Combine(Directory, "hive");
            var folder = Path.Combine(hive, "TEMPLATE", "FEATURES", Path.GetFileName(partFeatureFolder));
            Copy(Path.Combine(Root, partFeatureFolder), folder);
            edit(folder);
            Environment.SetEnvironmentVariable(SPFarm.HiveSetting, hive + Path.PathSeparator + Environment.GetEnvironmentVariable(SPFarm.HiveSetting));
        }

        public static string WebConfig { get { return File.ReadAllText(Path.Combine(Directory, "webapps", "content", "web.config")); } }
        public static string BaseWebConfig { get { return File.ReadAllText(Path.Combine(Directory, "webapps", "content", "web.base.config")); } }

        private static void Copy(string from, string to)
        {
            System.IO.Directory.CreateDirectory(to);
            foreach (var file in System.IO.Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var directory in System.IO.Directory.GetDirectories(from)) Copy(directory, Path.Combine(to, Path.GetFileName(directory)));
        }

        private static string FindRoot()
        {
            var directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "Zensalix.sln"))) directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            return directory;
        }
    }
}
