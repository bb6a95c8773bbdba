using System;
using System.IO;
using Microsoft.Win32;
using Tvsu.Beans;
using Tvsu.Gur;
using Xunit;

namespace SystemUpdate.Tests.Client
{
    public class GurRuleTests
    {
        static string Descriptor(string detectInstall, string dependencies)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Package name=\"GURTEST\" id=\"gurtest\" version=\"2.1\" hide=\"False\">"
                + "<Title default=\"EN\"><Desc id=\"EN\">GUR test</Desc></Title><Severity type=\"2\" /><Reboot type=\"0\" />"
                + "<Install type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.exe</Cmdline></Install>"
                + "<DetectInstall>" + detectInstall + "</DetectInstall><Dependencies>" + dependencies + "</Dependencies></Package>";
        }

        static Update Load(string xml)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gur014-" + Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(dir, "gurtest.xml");
            File.WriteAllText(file, xml);
            using (var stream = File.OpenRead(file))
                return new Update(dir + @"\gurtest.xml", stream);
        }

        [Fact]
        public void DetectInstallAndDependenciesFollowTheRegistryRules()
        {
            ClientRegistry.Seed();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GurTest014"))
                key.SetValue("Version", "2.10.3");

            // Installed when the registry holds version 2.1 or later; applies when the key is there and another is not.
            const string installed = "<_RegistryKeyValue type=\"REG_SZ\"><Key>HKLM\\SOFTWARE\\GurTest014</Key><KeyName>Version</KeyName><Version>2.1^</Version></_RegistryKeyValue>";
            const string applies = "<And><_RegistryKey><Key>HKLM\\SOFTWARE\\GurTest014</Key></_RegistryKey>"
                + "<Not><_RegistryKey><Key>HKEY_LOCAL_MACHINE\\SOFTWARE\\GurTest014Missing</Key></_RegistryKey></Not></And>";
            var gur = new GUR2();
            gur.SetXmlDescriptor(Load(Descriptor(installed, applies)));
            Assert.True(gur.EvaluateDetectInstall());
            Assert.True(gur.EvaluateDependencies(false));

            // 2.10.3 is below 3.0 (parts compare as numbers), and an Or of two missing keys does not hold.
            gur.SetXmlDescriptor(Load(Descriptor(installed.Replace("2.1^", "3.0^"),
                "<Or><_RegistryKey><Key>HKLM\\SOFTWARE\\GurTest014Missing</Key></_RegistryKey><_RegistryKey><Key>HKLM\\SOFTWARE\\GurTest014Gone</Key></_RegistryKey></Or>")));
            Assert.False(gur.EvaluateDetectInstall());
            Assert.False(gur.EvaluateDependencies(false));

            // A level x.y.* holds for x.y and x.y.n only: 2.10.3 is level 2.10, not 2.1.
            gur.SetXmlDescriptor(Load(Descriptor(installed.Replace("<Version>2.1^</Version>", "<Level>2.10.*</Level>"), applies)));
            Assert.True(gur.EvaluateDetectInstall());
            gur.SetXmlDescriptor(Load(Descriptor(installed.Replace("<Version>2.1^</Version>", "<Level>2.1.*</Level>"), applies)));
            Assert.False(gur.EvaluateDetectInstall());
        }
    }
}
