/*
 * A WPF view model for editing a PluginConfig made of delivery and self-delivery rules, each with
 * an active flag and some status flags, a time of day or a duration. Construction starts
 * LoadConfigCommand, which loads the config through the remote configuration service on the UI
 * scheduler and copies each rule into bindable properties. Times are shown as "HH:mm" and
 * durations as whole-minute text. SaveConfigCommand is enabled only while the four text fields
 * pass validation. It rebuilds a PluginConfig from the properties on a pool thread, saves it, then
 * closes the window and shows a notification on the window's dispatcher. Failures from either
 * command are logged, not rethrown.
 */
using Plugin.App.Models.Config;
using Plugin.App.Validator;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels
{
    public class ConfiguratorViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Holds the subscriptions that route each command's ThrownExceptions to the logger.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly RemoteConfigurationService<PluginConfig> _pluginConfigurationService;

        /// <summary>
        /// The config last read by LoadConfig; SaveConfig builds a fresh PluginConfig instead of
        /// editing this one.
        /// </summary>
        private PluginConfig _config;

        #region Delivery session closing

        /// <summary>
        /// ReactiveUI.Fody weaves each [Reactive] property to raise change notifications, which WPF
        /// bindings and WhenAnyValue in the constructor depend on.
        /// </summary>
        [Reactive]
        public bool DeliverySessionCloseIsActive { get; set; }

        [Reactive]
        public bool DeliverySessionIsClosingOnWayStatus { get; set; }

        [Reactive]
        public bool DeliverySessionIsClosingDeliveredStatus { get; set; }

        [Reactive]
        public bool DeliverySessionIsClosingConfrimedStatus { get; set; }

        #endregion Delivery session closing

        #region Delivery time closing

        [Reactive]
        public bool DeliveryTimeCloseIsActive { get; set; }

        /// <summary>
        /// Text in "HH:mm" form as shown in the view, e.g. "21:30"; it is checked by
        /// TimeStringValidator before saving is allowed.
        /// </summary>
        [Reactive]
        public string DeliveryTimeCloseTimeString { get; set; }

        [Reactive]
        public bool DeliveryTimeIsClosingOnWayStatus { get; set; }

        [Reactive]
        public bool DeliveryTimeIsClosingDeliveredStatus { get; set; }

        #endregion Delivery time closing

        #region Delivery duration closing

        [Reactive]
        public bool DeliveryDurationCloseIsActive { get; set; }

        /// <summary>
        /// Whole minutes as text, e.g. "45"; SaveConfig turns it back into a TimeSpan with
        /// int.Parse.
        /// </summary>
        [Reactive]
        public string DeliveryDurationCloseTimeString { get; set; }

        #endregion Delivery duration closing

        #region Delivery status closing

        [Reactive]
        public bool DeliveryStatusCloseIsActive { get; set; }

        [Reactive]
        public bool DeliveryStatusIsClosingOnWayStatus { get; set; }

        [Reactive]
        public bool DeliveryStatusIsClosingDeliveredStatus { get; set; }

        /// <summary>
        /// Despite its name, this flag is read from and written to DeliverySessionCancelCloseRule,
        /// not DeliveryStatusCloseRule.
        /// </summary>
        [Reactive]
        public bool DeliveryStatusUnconfrimedCancelIsActive { get; set; }

        #endregion Delivery status closing

        #region SelfDelivery session closing

        [Reactive]
        public bool SelfDeliverySessionCloseIsActive { get; set; }

        [Reactive]
        public bool SelfDeliverySessionIsClosingCookingStatus { get; set; }

        [Reactive]
        public bool SelfDeliverySessionIsClosingCookedStatus { get; set; }

        [Reactive]
        public bool SelfDeliverySessionIsClosingConfrimedStatus { get; set; }

        #endregion SelfDelivery session closing

        #region SelfDelivery time closing

        [Reactive]
        public bool SelfDeliveryTimeCloseIsActive { get; set; }

        [Reactive]
        public string SelfDeliveryTimeCloseTimeString { get; set; }

        [Reactive]
        public bool SelfDeliveryTimeIsClosingCookingStatus { get; set; }

        [Reactive]
        public bool SelfDeliveryTimeIsClosingCookedStatus { get; set; }

        #endregion SelfDelivery time closing

        #region SelfDelivery duration closing

        [Reactive]
        public bool SelfDeliveryDurationCloseIsActive { get; set; }

        [Reactive]
        public string SelfDeliveryDurationCloseTimeString { get; set; }

        #endregion SelfDelivery duration closing

        #region SelfDelivery status closing

        [Reactive]
        public bool SelfDeliveryStatusCloseIsActive { get; set; }

        [Reactive]
        public bool SelfDeliveryStatusIsClosingCookingStatus { get; set; }

        [Reactive]
        public bool SelfDeliveryStatusIsClosingCookedStatus { get; set; }

        [Reactive]
        public bool SelfDeliveryStatusUnconfrimedCancelIsActive { get; set; }

        #endregion SelfDelivery status closing

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen whose View is a DispatcherObject; otherwise
        /// the casts yield null and the access throws. SaveConfig uses this to return to the
        /// window's UI thread.
        /// </summary>
        public Dispatcher Dispatcher => ((DispatcherObject)(HostScreen as AppRouterScreen).View).Dispatcher;

        /// <summary>
        /// Route segment that the ReactiveUI router uses to identify this view model.
        /// </summary>
        public string UrlPathSegment { get { return "ConfiguratorView"; } }

        public IScreen HostScreen { get; }

        public IViewManager ViewManager { get; }

        /// <summary>
        /// Supplies the token for the initial load started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public ConfiguratorViewModel(
            ILogger logger,
            IScreen screen,
            IDialogService dialogService,
            IViewManager viewManager,
            RemoteConfigurationService<PluginConfig> pluginConfigurationService)
        {
            HostScreen = screen;
            _dialogService = dialogService;
            ViewManager = viewManager;
            _logger = logger;
            _pluginConfigurationService = pluginConfigurationService;

            #region Command states

            // Recomputes on every change to any of the four text fields. WhenAnyValue also emits
            // the current values at once, so the command's state is known before loading finishes.
            CanSaveConfigObservable = this.WhenAnyValue(
                x => x.DeliveryTimeCloseTimeString,
                x => x.SelfDeliveryTimeCloseTimeString,
                x => x.DeliveryDurationCloseTimeString,
                x => x.SelfDeliveryDurationCloseTimeString,
                (x1, x2, x3, x4) => CanSaveConfig(x1, x2, x3, x4));

            #endregion Command states

            #region Commands

            LoadConfigCommand = ReactiveUI.ReactiveCommand.CreateFromObservable(LoadConfig);
            // The second argument gates execution: while CanSaveConfigObservable yields false, the
            // command cannot run and bound buttons are disabled.
            SaveConfigCommand = ReactiveUI.ReactiveCommand.CreateFromObservable(SaveConfigObservable, CanSaveConfigObservable);

            // Subscribing to ThrownExceptions keeps command failures, such as a FormatException in
            // LoadConfig, out of ReactiveUI's default exception handler, which would otherwise
            // rethrow them.
            _disposables = new CompositeDisposable
            {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
            };

            // Starts loading as soon as the view model exists; the constructor does not wait for
            // the result.
            Observable.RunAsync(LoadConfigCommand.Execute(), _tokenSource.Token);

            #endregion Commands
        }

        #region Command states

        public IObservable<bool> CanSaveConfigObservable { get; }

        #endregion Command states

        #region ReactiveCommands

        public ReactiveUI.ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        public ReactiveUI.ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Each read builds a new command bound to the host window's Close, with the same cast
        /// requirements as Dispatcher.
        /// </summary>
        public ReactiveUI.ReactiveCommand<Unit, Unit> CloseCommand
            => ReactiveUI.ReactiveCommand.Create(((HostScreen as AppRouterScreen).View as Window).Close);

        public IObservable<Unit> LoadConfig()
        {
            // Runs on RxApp.MainThreadScheduler, so every bound property is set on the UI thread.
            return Observable.Start(() =>
            {
                _config = _pluginConfigurationService.Load();

                DeliverySessionCloseIsActive = _config.DeliverySessionCloseRule.IsActive;
                DeliverySessionIsClosingOnWayStatus = _config.DeliverySessionCloseRule.IsClosingOnWayStatus;
                DeliverySessionIsClosingDeliveredStatus = _config.DeliverySessionCloseRule.IsClosingDeliveredStatus;
                DeliverySessionIsClosingConfrimedStatus = _config.DeliverySessionCloseRule.IsClosingConfrimedStatus;

                DeliveryTimeCloseIsActive = _config.DeliveryTimeCloseRule.IsActive;
                // The stored string must match "HH:mm:ss" exactly; e.g. "21:30:00" becomes
                // "21:30". A mismatch throws FormatException, which ends the load; properties
                // assigned later in this block keep their previous values, and the error is logged
                // through ThrownExceptions.
                DeliveryTimeCloseTimeString = DateTime.ParseExact(_config.DeliveryTimeCloseRule.TimeString, "HH:mm:ss", CultureInfo.InvariantCulture).ToString("HH:mm");
                DeliveryTimeIsClosingOnWayStatus = _config.DeliveryTimeCloseRule.IsClosingOnWayStatus;
                DeliveryTimeIsClosingDeliveredStatus = _config.DeliveryTimeCloseRule.IsClosingDeliveredStatus;

                DeliveryDurationCloseIsActive = _config.DeliveryDurationCloseRule.IsActive;
                // TotalMinutes is a double, so 90 minutes gives "90". A duration with a fractional
                // minute gives non-integer text that int.TryParse in CanSaveConfig rejects, which
                // keeps saving disabled.
                DeliveryDurationCloseTimeString = _config.DeliveryDurationCloseRule.Time.TotalMinutes.ToString();

                DeliveryStatusCloseIsActive = _config.DeliveryStatusCloseRule.IsActive;
                DeliveryStatusIsClosingOnWayStatus = _config.DeliveryStatusCloseRule.IsClosingOnWayStatus;
                DeliveryStatusIsClosingDeliveredStatus = _config.DeliveryStatusCloseRule.IsClosingDeliveredStatus;
                DeliveryStatusUnconfrimedCancelIsActive = _config.DeliverySessionCancelCloseRule.IsActive;

                SelfDeliverySessionCloseIsActive = _config.SelfDeliverySessionCloseRule.IsActive;
                SelfDeliverySessionIsClosingCookingStatus = _config.SelfDeliverySessionCloseRule.IsClosingCookingStatus;
                SelfDeliverySessionIsClosingCookedStatus = _config.SelfDeliverySessionCloseRule.IsClosingCookedStatus;
                SelfDeliverySessionIsClosingConfrimedStatus = _config.SelfDeliverySessionCloseRule.IsClosingConfrimedStatus;

                SelfDeliveryTimeCloseIsActive = _config.SelfDeliveryTimeCloseRule.IsActive;
                SelfDeliveryTimeIsClosingCookingStatus = _config.SelfDeliveryTimeCloseRule.IsClosingCookingStatus;
                SelfDeliveryTimeIsClosingCookedStatus = _config.SelfDeliveryTimeCloseRule.IsClosingCookedStatus;
                SelfDeliveryTimeCloseTimeString = DateTime.ParseExact(_config.SelfDeliveryTimeCloseRule.TimeString, "HH:mm:ss", CultureInfo.InvariantCulture).ToString("HH:mm");

                SelfDeliveryDurationCloseIsActive = _config.SelfDeliveryDurationCloseRule.IsActive;
                SelfDeliveryDurationCloseTimeString = _config.SelfDeliveryDurationCloseRule.Time.TotalMinutes.ToString();

                SelfDeliveryStatusCloseIsActive = _config.SelfDeliveryStatusCloseRule.IsActive;
                SelfDeliveryStatusIsClosingCookingStatus = _config.SelfDeliveryStatusCloseRule.IsClosingCookingStatus;
                SelfDeliveryStatusIsClosingCookedStatus = _config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus;
                SelfDeliveryStatusUnconfrimedCancelIsActive = _config.SelfDeliverySessionCancelCloseRule.IsActive;
            }, RxApp.MainThreadScheduler);
        }

        public void SaveConfig()
        {
            try
            {
                // For the session, time and status rules, IsActive is recomputed as the OR of that
                // rule's status flags, so their *CloseIsActive properties are not read here. For
                // example, OnWay false and Delivered true gives IsActive true. The duration and
                // cancel rules copy their IsActive flag directly. Time strings are saved as the
                // view's text as is. int.Parse relies on CanSaveConfig having accepted the
                // duration text, e.g. "45" becomes a 45-minute TimeSpan.
                _pluginConfigurationService.Save(new PluginConfig()
                {
                    DeliverySessionCloseRule = new DeliverySessionCloseRuleConfig()
                    {
                        IsActive = DeliverySessionIsClosingOnWayStatus
                        || DeliverySessionIsClosingDeliveredStatus
                        || DeliverySessionIsClosingConfrimedStatus,
                        IsClosingOnWayStatus = DeliverySessionIsClosingOnWayStatus,
                        IsClosingDeliveredStatus = DeliverySessionIsClosingDeliveredStatus,
                        IsClosingConfrimedStatus = DeliverySessionIsClosingConfrimedStatus,
                    },
                    DeliveryTimeCloseRule = new DeliveryTimeCloseRuleConfig()
                    {
                        IsActive = DeliveryTimeIsClosingOnWayStatus || DeliveryTimeIsClosingDeliveredStatus,
                        TimeString = DeliveryTimeCloseTimeString,
                        IsClosingOnWayStatus = DeliveryTimeIsClosingOnWayStatus,
                        IsClosingDeliveredStatus = DeliveryTimeIsClosingDeliveredStatus,
                    },
                    DeliveryDurationCloseRule = new DeliveryDurationCloseRuleConfig()
                    {
                        IsActive = DeliveryDurationCloseIsActive,
                        Time = TimeSpan.FromMinutes(int.Parse(DeliveryDurationCloseTimeString)),
                    },
                    DeliveryStatusCloseRule = new DeliveryStatusCloseRuleConfig()
                    {
                        IsActive = DeliveryStatusIsClosingOnWayStatus || DeliveryStatusIsClosingDeliveredStatus,
                        IsClosingOnWayStatus = DeliveryStatusIsClosingOnWayStatus,
                        IsClosingDeliveredStatus = DeliveryStatusIsClosingDeliveredStatus,
                    },
                    DeliverySessionCancelCloseRule = new DeliverySessionCancelRuleConfig()
                    {
                        IsActive = DeliveryStatusUnconfrimedCancelIsActive,
                    },
                    SelfDeliverySessionCloseRule = new SelfDeliverySessionCloseRuleConfig()
                    {
                        IsActive = SelfDeliverySessionIsClosingCookingStatus
                        || SelfDeliverySessionIsClosingCookedStatus
                        || SelfDeliverySessionIsClosingConfrimedStatus,
                        IsClosingCookingStatus = SelfDeliverySessionIsClosingCookingStatus,
                        IsClosingCookedStatus = SelfDeliverySessionIsClosingCookedStatus,
                        IsClosingConfrimedStatus = SelfDeliverySessionIsClosingConfrimedStatus,
                    },
                    SelfDeliveryTimeCloseRule = new SelfDeliveryTimeCloseRuleConfig()
                    {
                        IsActive = SelfDeliveryTimeIsClosingCookingStatus || SelfDeliveryTimeIsClosingCookedStatus,
                        TimeString = SelfDeliveryTimeCloseTimeString,
                        IsClosingCookingStatus = SelfDeliveryTimeIsClosingCookingStatus,
                        IsClosingCookedStatus = SelfDeliveryTimeIsClosingCookedStatus,
                    },
                    SelfDeliveryDurationCloseRule = new SelfDeliveryDurationCloseRuleConfig()
                    {
                        IsActive = SelfDeliveryDurationCloseIsActive,
                        Time = TimeSpan.FromMinutes(int.Parse(SelfDeliveryDurationCloseTimeString)),
                    },
                    SelfDeliveryStatusCloseRule = new SelfDeliveryStatusCloseRuleConfig()
                    {
                        IsActive = SelfDeliveryStatusIsClosingCookingStatus || SelfDeliveryStatusIsClosingCookedStatus,
                        IsClosingCookingStatus = SelfDeliveryStatusIsClosingCookingStatus,
                        IsClosingCookedStatus = SelfDeliveryStatusIsClosingCookedStatus,
                    },
                    SelfDeliverySessionCancelCloseRule = new SelfDeliverySessionCancelRuleConfig()
                    {
                        IsActive = SelfDeliveryStatusUnconfrimedCancelIsActive,
                    }
                });

                // SaveConfig runs on a pool-thread task, so closing the window and showing the
                // dialog are marshalled to the window's dispatcher. This step is reached only
                // after Save returns without throwing.
                Dispatcher.Invoke(() =>
                {
                    ((HostScreen as AppRouterScreen).View as Window).Close();
                    // The window closes first, then a success notification is shown.
                    _dialogService.ShowNotification("НАСТРОЙКИ СОХРАНЕНЫ УСПЕШНО", "", "ХОРОШО");
                });
            }
            catch (Exception e)
            {
                // Any failure, whether in parsing, saving or the dispatcher call, is logged here.
                // The window stays open, and no exception reaches the command's ThrownExceptions.
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Wraps SaveConfig in a task started with Task.Factory.StartNew, so the save work runs on
        /// a pool thread while the observable's notifications are delivered on
        /// RxApp.MainThreadScheduler.
        /// </summary>
        public IObservable<Unit> SaveConfigObservable() => Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(SaveConfig), RxApp.MainThreadScheduler);

        #endregion ReactiveCommands

        #region Commandss

        /// <summary>
        /// Returns true only when both time texts pass TimeStringValidator and both duration texts
        /// parse as int. The check is evaluated left to right with short-circuit. It applies even
        /// to rules that are switched off, so an inactive rule with invalid text still blocks
        /// saving.
        /// </summary>
        internal bool CanSaveConfig(string deliveryTimeCloseTimeString, string selfDeliveryTimeCloseTimeString, string deliveryDurationCloseTimeString, string selfDeliveryDurationCloseTimeString)
        {
            // A new validator is created for each check. int.TryParse returns false for null,
            // empty or non-integer text such as "1.5", so any such duration value makes the result
            // false.
            if (new TimeStringValidator().Validate(deliveryTimeCloseTimeString).IsValid
                && new TimeStringValidator().Validate(selfDeliveryTimeCloseTimeString).IsValid
                && int.TryParse(deliveryDurationCloseTimeString, out _)
                && int.TryParse(selfDeliveryDurationCloseTimeString, out _))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Commandss
    }
}
