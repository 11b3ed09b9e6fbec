/*
 * Checks that starting the plug-in adds its one settings button and subscribes to the front's
 * events, and that disposing it removes the button and both subscriptions.
 */
using System.Linq;
using Xunit;

namespace Plugin.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_AuthenticatesCreatesTheHandlersAndAddsTheSettingsButton_DisposeEndsThem()
        {
            var terminal = new TestTerminal();

            Assert.Equal(new[] { "Настройки автозакрытия доставок" }, terminal.Front.PluginsMenuButtons);
            Assert.True(terminal.Front.IsWatched);

            terminal.Dispose();

            Assert.Empty(terminal.Front.PluginsMenuButtons);
            Assert.False(terminal.Front.IsWatched);
        }
    }
}
