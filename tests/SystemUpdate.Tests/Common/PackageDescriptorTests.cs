using System;
using System.IO;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace SystemUpdate.Tests.Common
{
    public class PackageDescriptorTests
    {
        const string Descriptor = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Package name=\"TESTPKG01\" id=\"testpkg01\" version=\"1.0\" hide=\"False\" pcdDescriptor=\"0230\">"
            + "<Title default=\"EN\"><Desc id=\"EN\">Test driver</Desc></Title><Severity type=\"2\" /><Vendor>Evritra</Vendor>"
            + "<ReleaseDate>2020-01-31</ReleaseDate><DiskSpaceNeeded>1024</DiskSpaceNeeded><Reboot type=\"3\" />"
            + "<Install rc=\"0,3010\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.exe -s</Cmdline></Install>"
            + "<Uninstall rc=\"0\" type=\"inf\"><PnPID><![CDATA[PCI\\VEN_8086]]></PnPID></Uninstall>"
            + "<Files><Installer><File><Name>setup.exe</Name><CRC>00</CRC><Size>10</Size></File></Installer></Files></Package>";
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pcd004-" + Guid.NewGuid().ToString("N"))).FullName;
        readonly string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCDSchema2_30.xsd");

        PackageProcessor Load(string file)
        {
            var processor = new PackageProcessor { File = file, Schema = schema };
            using (var stream = File.OpenRead(file))
                processor.LoadFromFile(stream);
            return processor;
        }

        [Fact]
        public void DescriptorLoadsChangesSavesAndReloads()
        {
            string file = Path.Combine(dir, "testpkg01.xml");
            File.WriteAllText(file, Descriptor);
            var processor = Load(file);
            Assert.True(processor.Valid);
            PackageElement package = processor.Package;
            package.Version = "2.0";
            processor.Package = package;
            processor.SaveToFile();

            Assert.True(PackageProcessor.ValidateDescriptor(file, schema));
            PackageElement again = Load(file).Package;
            Assert.Equal("2.0", again.Version);
            Assert.Equal("0,3010", again.Install.RC);
            Assert.Equal("setup.exe -s", again.Install.Cmdline[0].Commad);
            Assert.Equal(new[] { @"PCI\VEN_8086" }, again.Uninstall.PNPID);
            Assert.Contains("<Uninstall rc=\"0\" type=\"inf\">", File.ReadAllText(file));

            // An empty disk space loads as unknown.
            File.WriteAllText(file, Descriptor.Replace("<DiskSpaceNeeded>1024</DiskSpaceNeeded>", "<DiskSpaceNeeded></DiskSpaceNeeded>"));
            Assert.Equal(-1, Load(file).Package.DiskSpaceNeeded.Space);

            // Refused: a descriptor that is not XML loads as no package.
            File.WriteAllText(file, Descriptor.Substring(0, 200));
            Assert.Null(Load(file).Package);
        }

        [Fact]
        public void SchemaRefusesWhatTheReaderDoesNotTake()
        {
            string file = Path.Combine(dir, "refused.xml");
            File.WriteAllText(file, Descriptor.Replace("<Severity type=\"2\" />", "<Severity type=\"99\" />"));
            Assert.False(PackageProcessor.ValidateDescriptor(file, schema));
        }
    }
}
