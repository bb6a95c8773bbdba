using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CSharp;
using SystemUpdate.Tests.Support;
using Xunit;

namespace SystemUpdate.Tests.IA
{
    [CollectionDefinition("IA", DisableParallelization = true)]
    public class IACollection
    {
    }

    /// <summary>IA.exe run under Mono from a copy of its output folder (IA/bin/&lt;configuration&gt;), with its own registry and the sample WMI machine.
    /// Not in parallel: the XMLCompare test sets MONO_REGISTRY_PATH and the current directory of this process.</summary>
    [Collection("IA")]
    public class IATests : IDisposable
    {
        private readonly string scratch = Path.Combine(Path.GetTempPath(), "ia-" + Guid.NewGuid().ToString("N"));
        private readonly string ia, work, reg;
        private readonly Dictionary<string, string> env;

        public IATests()
        {
            ia = Path.Combine(scratch, "bin", "ia");
            work = Path.Combine(scratch, "work");
            reg = Path.Combine(scratch, "reg");
            string output = Path.Combine(ProgramRunner.RepoRoot, "IA", "bin", Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));
            foreach (string dir in Directory.GetDirectories(output, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(output, ia));
            foreach (string file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(output, ia));
            Directory.CreateDirectory(work);
            Directory.CreateDirectory(Path.Combine(scratch, "win"));
            env = new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", reg },
                { "SYSTEMUPDATE_WMI_FILE", Path.Combine(ProgramRunner.RepoRoot, "stubs", "System.Management", "machine.xml") },
                { "SystemRoot", Path.Combine(scratch, "win") },
            };
        }

        public void Dispose()
        {
            Directory.Delete(scratch, true);
        }

        private string Run(string args, string testValue = "first")
        {
            env["IA_TEST"] = testValue;
            string output;
            ProgramRunner.Run(Path.Combine(ia, "IA.exe"), args, work, env, out output);
            return output;
        }

        // A key of Mono's file registry (HKLM), as values.xml under MONO_REGISTRY_PATH.
        private void SetKey(string key, string name, string value)
        {
            string dir = Path.Combine(reg, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }

        private string GetKey(string key, string name)
        {
            string file = Path.Combine(reg, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            return File.Exists(file) ? XDocument.Load(file).Root.Elements().Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault() : null;
        }

        private static XElement Load(string path)
        {
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { CheckCharacters = false }))
                return XElement.Load(reader);
        }

        private static string[] Sections(XElement snapshot)
        {
            return snapshot.Elements("SECTION").Select(s => (string)s.Attribute("ID")).ToArray();
        }

        private static string Value(XElement snapshot, string section, string table, string row, string item)
        {
            return snapshot.Elements("SECTION").Single(s => (string)s.Attribute("ID") == section).Elements("TABLE").Single(t => (string)t.Attribute("ID") == table)
                .Elements("ROW").Where(r => row == null || r.Elements().First().Value == row).Elements().Single(i => (string)i.Attribute("ID") == item).Value;
        }

        private static readonly string[] All = { "SYSTEM SUMMARY", "GATHERER INFORMATION", "ENVIRONMENT", "DEMOGRAPHICS", "PRINTERS", "NETWORK", "DEVICE DRIVERS AND SERVICES" };

        [Fact]
        public void ScanWritesASectionFromEachCollector()
        {
            SetKey(@"SOFTWARE\IBM\System Information Gatherer\Demographics\assetform", "assettag", "TAG-42");
            Assert.Contains("Run complete, rc = 0", Run("-filename" + Path.Combine(work, "snap")));
            XElement snapshot = Load(Path.Combine(work, "snap.xml"));
            Assert.Equal(All, Sections(snapshot));
            Assert.Equal("TAG-42", Value(snapshot, "DEMOGRAPHICS", "Asset Demographics", "assettag", "Value"));
            Assert.Equal("first", Value(snapshot, "ENVIRONMENT", "Current", "IA_TEST", "Value"));
            Assert.Equal("Evritra", Value(snapshot, "SYSTEM SUMMARY", "System Summary", null, "System Vendor"));
            Assert.Equal("WIN10", Value(snapshot, "SYSTEM SUMMARY", "Operating System", null, "OS"));
            Assert.Equal("Sample LaserJet PCL 6", Value(snapshot, "PRINTERS", "Installed Printers", null, "Driver Name"));

            Run("");
            string named = Directory.GetFiles(work, "Evritra_20AN00CAUS_PF0ABCDE_*.xml").Single();
            Assert.Equal(All, Sections(Load(named)));
        }

        [Fact]
        public void SectionAndProbesCollectOnlyThose()
        {
            Assert.Contains("PRINTERS ...", Run("-section SYSTEM_SUMMARY PRINTERS"));
            Assert.Equal(new[] { "SYSTEM SUMMARY", "PRINTERS" }, Sections(Load(Path.Combine(work, "section_result.xml"))));
            Run("-silent -local -probes GATHERER_INFORMATION -filename" + Path.Combine(work, "probes"));
            Assert.Equal(new[] { "GATHERER INFORMATION" }, Sections(Load(Path.Combine(work, "probes.xml"))));
        }

        [Fact]
        public void ListsSectionsAndTables()
        {
            Assert.EndsWith(string.Join("\n", All.Select(s => s.Replace(' ', '_'))), Run("-listsections").Trim());
            Assert.Contains("NETWORK\n    Network_Adapters\n    Network_Adapter_Configuration\n", Run("-listtables"));
            Assert.EndsWith("\nSYSTEM_SUMMARY\nGATHERER_INFORMATION", Run("-level 1 -listsections").Trim());
            Assert.EndsWith("\nDEMOGRAPHICS\n    Asset_Demographics\n    User_Demographics", Run("-level 2 -listtables").Trim());
        }

        [Fact]
        public void QueryPrintsTheRows()
        {
            string output = Run("-query \"select environment.current.value from environment.current where environment.current.variable_name like 'IA_TES%'\"", "queried");
            Assert.EndsWith("reserved.\n\nqueried", output.Trim());
        }

        [Fact]
        public void VpdIsWrittenToTheRegistry()
        {
            Assert.Contains("OK", Run("-vpd"));
            const string key = @"SOFTWARE\Evritra\TELREVEX\IA\VPD";
            Assert.Equal(new[] { "Evritra", "20AN00CAUS", "PF0ABCDE", "00112233445566778899AABBCCDDEEFF" },
                new[] { "Vendor", "Model", "Serial", "UUID" }.Select(n => GetKey(key, n)));
        }

        [Fact]
        public void CustomCollectorIsRegisteredScannedUnregisteredAndDeleted()
        {
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = Path.Combine(ia, "mycol.dll") },
                "public static class Collector { public static int Execute(string path) { System.IO.File.WriteAllText(path, \"<GATHERED_DATA><SECTION ID='MY SECTION'>" +
                "<TABLE ID='Mine'><ROW><STR ID='Value'>\" + System.Environment.GetEnvironmentVariable(\"IA_TEST\") + \"</STR></ROW></TABLE></SECTION></GATHERED_DATA>\"); return 0; } }");
            Assert.Empty(built.Errors);
            File.WriteAllText(Path.Combine(work, "CCD_MANIFEST.xml"), "<CCD_MANIFEST><CCD_NAME>MY SECTION</CCD_NAME><FILES>" +
                "<FILE ID=\"0\">mycol.dll</FILE><FILE ID=\"1\">..\\..\\escape.txt</FILE></FILES></CCD_MANIFEST>");
            File.WriteAllText(Path.Combine(scratch, "escape.txt"), "outside");
            Assert.Contains("Register complete", Run("-register CCD_MANIFEST.xml"));
            Assert.True(File.Exists(Path.Combine(ia, "custom", "mycol", "mycol.dll")));
            Assert.False(File.Exists(Path.Combine(ia, "escape.txt")));
            Assert.Contains("<SECTION ID=\"MY SECTION\" CLTNAME=\"mycol\" CLTTYPE=\"2\" />", File.ReadAllText(Path.Combine(ia, "metadata.xml")));
            Assert.Contains("MY_SECTION", Run("-listsections"));
            Run("-filename" + Path.Combine(work, "snap"));
            XElement snapshot = Load(Path.Combine(work, "snap.xml"));
            Assert.Equal(All.Concat(new[] { "MY SECTION" }), Sections(snapshot));
            Assert.Equal("first", Value(snapshot, "MY SECTION", "Mine", null, "Value"));

            Run("-unregister CCD_MANIFEST.xml -delete CCD_MANIFEST.xml");
            Assert.DoesNotContain("MY SECTION", File.ReadAllText(Path.Combine(ia, "metadata.xml")) + File.ReadAllText(Path.Combine(ia, "level.xml")));
            Assert.False(Directory.Exists(Path.Combine(ia, "custom", "mycol")));
        }

        [Fact]
        public void InstallAndUninstallTheDriver()
        {
            const string key = @"SYSTEM\CurrentControlSet\Services\tvthper";
            Run("-install");
            Assert.Equal(@"System32\drivers\tvtdrv.sys", GetKey(key, "ImagePath"));
            Run("-uninstall");
            Assert.Null(GetKey(key, "ImagePath"));
        }

        [Fact]
        public void WrongArgumentPrintsHelp()
        {
            string help = Run("-bogus");
            Assert.StartsWith("Usage: IA [-filename<file>]", help);
            Assert.Contains("\n-filename<file>\n", help); // the path follows the switch directly, as IA reads it
            Assert.Equal("Invalid level\n-level <1-5> [-listsections | -listtables]", string.Join("\n", Run("-level x").Split('\n').Take(2)));
        }

        [Fact]
        public void XmlCompareReportsWhatDiffers()
        {
            Run("-filename" + Path.Combine(work, "one"));
            Run("-filename" + Path.Combine(work, "two"), "second");
            string index = Path.Combine(reg, "LocalMachine", "software", "evritra", "telrevex", "ia", "snapshot");
            Directory.CreateDirectory(index);
            File.WriteAllText(Path.Combine(index, "values.xml"), "<values>" + string.Concat(new[] { "one", "two" }.Select((name, i) =>
                "<value name=\"path" + i + "\" type=\"string\">" + Path.Combine(work, name + ".xml") + "</value>" +
                string.Concat(new[] { "index", "age", "lock", "level" }.Select(v => "<value name=\"" + v + i + "\" type=\"int\">" + (v == "level" ? 5 : i) + "</value>")) +
                "<value name=\"comments" + i + "\" type=\"string\"></value>")) + "</values>");
            string oldRegistry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", reg);
            AppDomain domain = AppDomain.CreateDomain("XMLCompare", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(ia, "IA.exe.config") });
            try
            {
                var runner = (CompareRunner)domain.CreateInstanceAndUnwrap(typeof(CompareRunner).Assembly.FullName, typeof(CompareRunner).FullName);
                Assert.Equal(new[] { "False", "True", "DIFFERENT", "True", "True", "False" }, runner.Compare(ia));
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", oldRegistry);
            }
        }
    }

    /// <summary>Runs XMLCompare in a domain configured by IA.exe.config, over snapshots 0 and 1 of the snapshot index.</summary>
    public class CompareRunner : MarshalByRefObject
    {
        public string[] Compare(string ia)
        {
            string oldDir = Environment.CurrentDirectory;
            try
            {
                Source.Provider.SnapshotManager.Instance(); // its GlobalSetting moves the current directory to Engine.dll's folder (the tests' own)
                Directory.SetCurrentDirectory(ia); // XMLCompare loads Resource.dll from there
                var compare = new Evritra.TELREVEX.IA.XML.XMLCompare();
                compare.SetCHKList(0, 1);
                return new[] { compare.CompareVersions("ENVIRONMENT", "Current").ToString(), compare.CompareVersions("PRINTERS", "").ToString(),
                    ((Evritra.TELREVEX.IA.XML.FlagTreeView)compare.CompareVersionsForTreeViewDisplay("GATHERER INFORMATION", "Parameters")).ToString(),
                    Evritra.TELREVEX.IA.XML.XMLCompare.CompareVersions("NETWORK", "", 0, 1).ToString(), // the sixth section, five tables
                    new Evritra.TELREVEX.IA.XML.Compare().CompareVersions("PRINTERS", "", 0, 1).ToString(), // the older comparison, of one CHK
                    new Evritra.TELREVEX.IA.XML.Compare().CompareVersions("GATHERER INFORMATION", "Parameters", 0, 1).ToString() };
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
            }
        }
    }
}
