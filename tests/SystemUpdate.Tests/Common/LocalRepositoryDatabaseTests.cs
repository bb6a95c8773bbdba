using System;
using System.IO;
using System.Linq;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.Util.Log;
using Xunit;

namespace SystemUpdate.Tests.Common
{
    public class LocalRepositoryDatabaseTests
    {
        static string Package(string name, string status, string mtm, string lang)
        {
            return "<Package name=\"" + name + "\" description=\"" + name + " driver\"><Version>1.2</Version><ReleaseDate>2020-01-31</ReleaseDate>"
                + "<Size>2048</Size><LocalPath>\\" + name + "\\" + name + ".xml</LocalPath><FileName>" + name + ".xml</FileName><Status>" + status + "</Status>"
                + "<SystemCompatibility><System mtm=\"" + mtm + "\" os=\"WIN10\" oslang=\"" + lang + "\" /></SystemCompatibility></Package>";
        }

        [Fact]
        public void EachRepositoryOfASessionIsAnsweredFromItsOwnDatabaseOrFolders()
        {
            if (Environment.GetEnvironmentVariable("ALLUSERSPROFILE") == null)
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Path.GetTempPath(), "lr004-allusers-" + Guid.NewGuid().ToString("N")));
            LocalRepositoryDatabaseManager.Logger = new NullLogger();
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lr004-" + Guid.NewGuid().ToString("N"))).FullName;

            // database.xml (and its schema) beside the packages, at the path the code joins with '\'.
            string share = Directory.CreateDirectory(Path.Combine(root, "database")).FullName;
            File.WriteAllText(share + @"\database.xml", "<Database version=\"300\">" + Package("match", "Active", "2373MS1", "EN")
                + Package("otherlang", "Active", "2373MS1", "JP") + Package("othermtm", "Active", "9999XX9", "EN")
                + Package("testonly", "Test", "2373MS1", "EN") + "</Database>");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.xsd"), share + @"\database.xsd");
            var found = LocalRepositoryDatabaseManager.GetDescriptors(share, "2373ms1", "win10", "EN", "");
            var only = Assert.Single(found);
            Assert.Equal("match.xml", only.FileName);
            Assert.Equal(@"\match\match.xml", only.Url);
            Assert.Equal(2048, only.Size);
            Assert.Equal("match driver", only.FileDescription);

            // Then, in the same session, a repository with no database.xml: every .xml of its package folders.
            string folders = Path.Combine(root, "folders");
            foreach (string name in new[] { "pkga", "pkgb" })
            {
                Directory.CreateDirectory(Path.Combine(folders, name));
                File.WriteAllText(Path.Combine(folders, name, name + ".xml"), "<Package />");
                File.WriteAllText(Path.Combine(folders, name, name + ".exe"), "MZ");
            }
            var scanned = LocalRepositoryDatabaseManager.GetDescriptors(folders, "2373MS1", "WIN10", "EN", "");
            Assert.Equal(new[] { "pkga.xml", "pkgb.xml" }, scanned.Select(d => d.FileName).OrderBy(n => n));
        }
    }
}
