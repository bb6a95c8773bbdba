using Telrevex.Mapping;
using Tvsu.Engine.Process;
using Xunit;

namespace SystemUpdate.Tests.Client
{
    public class MappingParserTests
    {
        [Fact]
        public void HelloMapsTheEgatherSystemAndLanguageToTheCatalogNames()
        {
            // The mapping interface ships inside Tvsu.Client, where HelloProcess reads it.
            var mapping = new MappingParser(typeof(HelloProcess).Assembly.GetManifestResourceStream("Client.MappingInterface.xml"));
            Assert.Equal("Windows 10", mapping.OSs[new OSeGatherer { OSTvtia = "WIN10-PRO" }].OSQuest);
            Assert.Equal("WIN81", mapping.OSs[new OSeGatherer { OSTvtia = "WIN81-ENT.SP1" }].OSPCDPackSpec);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => mapping.OSs[new OSeGatherer { OSTvtia = "WIN100" }]);
            Assert.Equal("JP", mapping.Languages["JPN"].LPS);
            Assert.Equal("CHT", mapping.Languages["zhh"].Quest);
        }
    }
}
