using System.Collections.Generic;
using UNCRemoting;
using Xunit;

namespace SystemUpdate.Tests.Common
{
    public class UNCConnectorTests
    {
        [Fact]
        public void ConnectorHandsEachActionOnAsItself()
        {
            var actions = new[] { UNCAction.LaunchHelp, UNCAction.OpenFile, UNCAction.OpenSilentFile,
                UNCAction.LaunchIE, UNCAction.ChangeUrl, UNCAction.BrowserRedirect, UNCAction.ExecuteExplorer };
            var received = new List<UNCAction>();
            var connector = new Connector();
            connector.UNCEvent += (sender, e) => received.Add(e.CurrentAction);
            foreach (UNCAction action in actions)
                connector.DoEvent(action, "https://support.example/");
            Assert.Equal(actions, received.ToArray());
            Assert.Equal(actions.Length, new HashSet<UNCAction>(received).Count);
        }
    }
}
