/*
 * Tests the plug-in's settings in three parts. The first is the configuration service, which keeps
 * the rules per terminal in a JSON file. The second is the plug-ins menu button, which opens the
 * configurator only for a user with B_ADM. The third is the configurator view model, which shows
 * the rules as text fields and allows saving only well-formed values.
 */
using System;
using System.Reactive.Linq;
using Autofac;
using Plugin.App.Models.Config;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.InMemory;
using TerminalService.Sdk;
using Xunit;

namespace Plugin.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The file the configuration service keeps under the terminal's id; the first test writes
        /// and reads it directly.
        /// </summary>
        private const string ConfigFileName = "auto_delivery_closing_config.json";

        [Fact]
        public void Configuration_GivesDefaults_FillsTheRulesAStoredFileLacksAndSavesThemBack()
        {
            using (var terminal = new TestTerminal())
            {
                // Get's defaults have all ten rules switched off.
                var defaults = terminal.Configuration.Get();
                Assert.All(new BaseRuleConfig[]
                {
                    defaults.DeliverySessionCloseRule, defaults.DeliveryTimeCloseRule, defaults.DeliveryStatusCloseRule,
                    defaults.DeliveryDurationCloseRule, defaults.DeliverySessionCancelCloseRule, defaults.SelfDeliverySessionCloseRule,
                    defaults.SelfDeliveryTimeCloseRule, defaults.SelfDeliveryStatusCloseRule, defaults.SelfDeliveryDurationCloseRule,
                    defaults.SelfDeliverySessionCancelCloseRule
                }, rule => Assert.False(rule.IsActive));

                var terminalId = terminal.Front.GetHostTerminal().Id;
                // A FileTerminalService of the test's own writes a file holding a single rule for
                // the terminal the plug-in runs on, and Load then finds that file.
                var files = new FileTerminalService();
                files.WriteConfigFile(terminalId, ConfigFileName, "{\"DeliveryStatusCloseRule\":{\"IsActive\":true,\"IsClosingOnWayStatus\":true}}");

                // Load keeps the stored rule and fills the rules the file lacks with their
                // defaults: zero duration and inactive. It then writes the filled configuration
                // back, as the file's new contents show.
                var loaded = terminal.Configuration.Load();

                Assert.True(loaded.DeliveryStatusCloseRule.IsClosingOnWayStatus);
                Assert.Equal(TimeSpan.Zero, loaded.DeliveryDurationCloseRule.Time);
                Assert.False(loaded.SelfDeliveryDurationCloseRule.IsActive);
                Assert.False(loaded.DeliverySessionCancelCloseRule.IsActive);
                Assert.False(loaded.SelfDeliverySessionCancelCloseRule.IsActive);
                var stored = files.ReadConfigFile(terminalId, ConfigFileName);
                Assert.Contains("\"DeliveryDurationCloseRule\"", stored);
                Assert.Contains("\"SelfDeliverySessionCancelCloseRule\"", stored);
            }
        }

        [Fact]
        public void Configuration_SaveThenGetAndLoadGiveTheSavedValues()
        {
            using (var terminal = new TestTerminal())
            {
                terminal.Configuration.Get();
                var config = terminal.Configuration.Load();
                config.DeliveryTimeCloseRule.Time = new TimeSpan(14, 30, 0);
                config.SelfDeliveryDurationCloseRule.Time = TimeSpan.FromMinutes(45);
                config.DeliverySessionCloseRule.IsClosingConfrimedStatus = true;

                // The saved values come back unchanged through both Get and Load: a time of day, a
                // duration in minutes and a status flag.
                terminal.Configuration.Save(config);

                foreach (var served in new[] { terminal.Configuration.Get(), terminal.Configuration.Load() })
                {
                    Assert.Equal(new TimeSpan(14, 30, 0), served.DeliveryTimeCloseRule.Time);
                    Assert.Equal(TimeSpan.FromMinutes(45), served.SelfDeliveryDurationCloseRule.Time);
                    Assert.True(served.DeliverySessionCloseRule.IsClosingConfrimedStatus);
                }
            }
        }

        [Fact]
        public void SettingsButton_OpensTheConfiguratorOnlyForAUserWithB_ADM()
        {
            using (var terminal = new TestTerminal())
            {
                const string caption = "Настройки автозакрытия доставок";

                // The cashier lacks B_ADM, so the click ends without reaching the configurator.
                // The administrator's PIN has it, so it answers the permission popup and the click
                // goes on to the window.
                terminal.Front.ClickPluginsMenuButton(caption, TestTerminal.CashierPin);
                var opening = Assert.ThrowsAny<Exception>(() => terminal.Front.ClickPluginsMenuButton(caption, TestTerminal.AdminPin));

                // Mono has no WPF: the administrator's click goes as far as the configurator's window.
                Assert.Contains("ShowConfigurator", opening.StackTrace);
                Assert.Contains("PresentationFramework", opening.Message);
            }
        }

        [Fact]
        public void ConfiguratorViewModel_LoadsTheStoredConfigurationIntoItsFields()
        {
            using (var terminal = new TestTerminal())
            {
                terminal.Configure(config =>
                {
                    config.DeliveryTimeCloseRule.Time = new TimeSpan(14, 30, 0);
                    config.DeliveryDurationCloseRule.IsActive = true;
                    config.DeliveryDurationCloseRule.Time = TimeSpan.FromMinutes(45);
                    config.SelfDeliveryTimeCloseRule.Time = new TimeSpan(9, 5, 0);
                    config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus = true;
                });

                // The view model shows a time of day as two-digit hours and minutes and a duration
                // as whole minutes. So 9:05 gives "09:05", 45 minutes gives "45" and the unset
                // self-delivery duration gives "0".
                var viewModel = CreateViewModel(terminal);

                Assert.Equal("14:30", viewModel.DeliveryTimeCloseTimeString);
                Assert.Equal("45", viewModel.DeliveryDurationCloseTimeString);
                Assert.True(viewModel.DeliveryDurationCloseIsActive);
                Assert.Equal("09:05", viewModel.SelfDeliveryTimeCloseTimeString);
                Assert.Equal("0", viewModel.SelfDeliveryDurationCloseTimeString);
                Assert.True(viewModel.SelfDeliveryStatusIsClosingCookedStatus);
                Assert.False(viewModel.SelfDeliveryStatusIsClosingCookingStatus);
            }
        }

        /// <summary>
        /// An empty time is refused, and so is 24:00, which is not a time of day. A duration with a
        /// unit is refused as well, while a one-digit hour such as 9:05 is allowed.
        /// </summary>
        [Theory]
        [InlineData("", "45", false)]
        [InlineData("24:00", "45", false)]
        [InlineData("14:30", "45 min", false)]
        [InlineData("9:05", "45", true)]
        public void ConfiguratorViewModel_CanSaveOnlyGoodTimesAndDurations(string time, string duration, bool canSave)
        {
            using (var terminal = new TestTerminal())
            {
                var viewModel = CreateViewModel(terminal);

                viewModel.DeliveryTimeCloseTimeString = time;
                viewModel.SelfDeliveryDurationCloseTimeString = duration;

                // FirstAsync().Wait() takes the first value the observable gives when subscribed
                // after both fields are set.
                Assert.Equal(canSave, viewModel.CanSaveConfigObservable.FirstAsync().Wait());
            }
        }

        /// <summary>
        /// As the dialog service creates it: with the view manager and the screen that hosts it.
        /// </summary>
        private static ConfiguratorViewModel CreateViewModel(TestTerminal terminal)
        {
            // Autofac fills the viewManager parameter by name and the IScreen by type. The view
            // manager answers permission popups with the administrator's PIN.
            return terminal.Plugin.Container.Resolve<ConfiguratorViewModel>(
                new NamedParameter("viewManager", new ViewManager(terminal.Front, TestTerminal.AdminPin)),
                new TypedParameter(typeof(IScreen), new AppRouterScreen()));
        }
    }
}
