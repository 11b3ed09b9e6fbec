/*
 * Connects a ConfiguratorViewModel to a WPF user control for editing delivery and self-delivery
 * closing settings. Inside WhenActivated it binds each view-model flag or time string two-way to a
 * radio button or text box, and binds the save and close commands to two buttons. All of these
 * bindings are disposed together when the view deactivates. When the control loads, its handler
 * starts the view model's config-loading command. The constructor then applies a theme to the
 * control's own resources if a ResourceService is registered.
 */
#region using
using Plugin.Sdk.Wpf.Services;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;
using System.Reactive;
using Plugin.App.Wpf.ViewModels;
using Serilog;
using System.Diagnostics.CodeAnalysis;
#endregion

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// ConfiguratorView.xaml için etkileşim mantığı
    /// </summary>
    public partial class ConfiguratorView : UserControl, IViewFor<ConfiguratorViewModel>
    {
        
        /// <summary>
        /// Backing store for ViewModel. It is registered without metadata, so its value stays null
        /// until a host or XAML assigns a view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ConfiguratorViewModel), typeof(ConfiguratorView));

        /// <summary>
        /// Reads and writes go through the dependency property, so WPF data binding and
        /// ReactiveUI's IViewFor see the same single value.
        /// </summary>
        public ConfiguratorViewModel ViewModel
        {
            get => (ConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// ViewModel must already be set when this runs, or the dereference throws. Execute returns
        /// an observable that does nothing until subscribed, and RunAsync supplies that
        /// subscription. The result is not awaited, so the handler returns before loading finishes,
        /// and CancellationToken.None means the load cannot be cancelled from here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            //LoadConfig
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);

        }

        private void StatusPanel_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Explicit non-generic IViewFor member used by ReactiveUI. Assigning an object that is not
        /// a ConfiguratorViewModel throws InvalidCastException from the cast.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ConfiguratorViewModel)value; }

        public ConfiguratorView()
        {
            // Creates the named XAML elements such as the radio buttons and inputs. The binding
            // expressions below dereference these elements, and Resources must be populated before
            // the theme is applied.
            InitializeComponent();

            // The callback runs on each activation, and everything added to the disposable is
            // released on deactivation. Because of this, repeated activations never stack
            // duplicate bindings.
            this.WhenActivated(disposable =>
            {
                #region DeliveryInfoPage

                //DeliverySession
                this.Bind(ViewModel,
                                x => x.DeliverySessionIsClosingOnWayStatus,
                                x => x.DeliverySessionClosingOnWayStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // Two-way binding between a bool view-model flag and the radio's bool? IsChecked.
                // Checking the radio writes true back, and a view-model change updates the radio.
                this.Bind(ViewModel,
                                x => x.DeliverySessionIsClosingDeliveredStatus,
                                x => x.DeliverySessionClosingDeliveredStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // Third option of the delivery-session group. The time and status groups below
                // offer only the on-way and delivered choices.
                this.Bind(ViewModel,
                                x => x.DeliverySessionIsClosingConfrimedStatus,
                                x => x.DeliverySessionClosingConfrimedStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                //DeliveryTime
                this.Bind(ViewModel,
                                x => x.DeliveryTimeCloseTimeString,
                                x => x.DeliveryTimeCloseTimeInput.Text)
                                .DisposeWith(disposable);

                // The close-time text above and these two status radios together make up the
                // delivery-time settings.
                this.Bind(ViewModel,
                                x => x.DeliveryTimeIsClosingOnWayStatus,
                                x => x.DeliveryTimeClosingOnWayStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                this.Bind(ViewModel,
                                x => x.DeliveryTimeIsClosingDeliveredStatus,
                                x => x.DeliveryTimeClosingDeliveredStatusRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryTime

                //DeliveryDuration
                this.Bind(ViewModel,
                                x => x.DeliveryDurationCloseTimeString,
                                x => x.DeliveryDurationCloseTimeInput.Text)
                                .DisposeWith(disposable);

                // The duration setting has one radio for its active flag and no status choice.
                this.Bind(ViewModel,
                                x => x.DeliveryDurationCloseIsActive,
                                x => x.DeliveryDurationEnabledRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryDuration

                //DeliveryStatus
                this.Bind(ViewModel,
                                x => x.DeliveryStatusIsClosingOnWayStatus,
                                x => x.DeliveryStatusClosingOnWayStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                this.Bind(ViewModel,
                                x => x.DeliveryStatusIsClosingDeliveredStatus,
                                x => x.DeliveryStatusClosingDeliveredStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // The cancel option is bound to a separate active flag, not to a closing status.
                this.Bind(ViewModel,
                                x => x.DeliveryStatusUnconfrimedCancelIsActive,
                                x => x.DeliveryCancelRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryStatus
                #endregion

                #region SelfDeliveryPage
                //DeliverySession
                this.Bind(ViewModel,
                                x => x.SelfDeliverySessionIsClosingCookingStatus,
                                x => x.SelfDeliverySessionClosingCookingStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // The self-delivery page mirrors the delivery page but uses cooking and cooked
                // where delivery uses on-way and delivered.
                this.Bind(ViewModel,
                                x => x.SelfDeliverySessionIsClosingCookedStatus,
                                x => x.SelfDeliverySessionClosingCookedStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                this.Bind(ViewModel,
                                x => x.SelfDeliverySessionIsClosingConfrimedStatus,
                                x => x.SelfDeliverySessionClosingConfrimedStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                //DeliveryTime
                this.Bind(ViewModel,
                                x => x.SelfDeliveryTimeCloseTimeString,
                                x => x.SelfDeliveryTimeCloseTimeInput.Text)
                                .DisposeWith(disposable);

                // Text inputs in this block are bound straight to string properties. The view does
                // no parsing, so the view model receives the raw text.
                this.Bind(ViewModel,
                                x => x.SelfDeliveryTimeIsClosingCookingStatus,
                                x => x.SelfDeliveryTimeClosingCookingStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                this.Bind(ViewModel,
                                x => x.SelfDeliveryTimeIsClosingCookedStatus,
                                x => x.SelfDeliveryTimeClosingCookedStatusRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryTime

                //DeliveryDuration
                this.Bind(ViewModel,
                                x => x.SelfDeliveryDurationCloseTimeString,
                                x => x.SelfDeliveryDurationCloseTimeInput.Text)
                                .DisposeWith(disposable);

                // Counterpart of the delivery-duration active radio, for self-delivery.
                this.Bind(ViewModel,
                                x => x.SelfDeliveryDurationCloseIsActive,
                                x => x.SelfDeliveryDurationEnabledRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryDuration

                //DeliveryStatus
                this.Bind(ViewModel,
                                x => x.SelfDeliveryStatusIsClosingCookingStatus,
                                x => x.SelfDeliveryStatusClosingCookingStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // Self-delivery status options mirror the delivery status group above.
                this.Bind(ViewModel,
                                x => x.SelfDeliveryStatusIsClosingCookedStatus,
                                x => x.SelfDeliveryStatusClosingCookedStatusRadio.IsChecked)
                                .DisposeWith(disposable);

                // Self-delivery cancel flag, bound the same way as DeliveryCancelRadio.
                this.Bind(ViewModel,
                                x => x.SelfDeliveryStatusUnconfrimedCancelIsActive,
                                x => x.SelfDeliveryCancelRadio.IsChecked)
                                .DisposeWith(disposable);
                //End - DeliveryStatus

                #endregion


                //BindCommands
                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);
                // BindCommand drives each button's command, so clicking it executes the command
                // and the button's enabled state follows the command's CanExecute.
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);
            });

            // Both null-conditionals make theming optional. If no locator or no ResourceService is
            // available, the theme is skipped without error, and only this control's Resources are
            // affected.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
    }
}
