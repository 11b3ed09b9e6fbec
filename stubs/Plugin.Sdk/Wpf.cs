// Stand-in for the maker's WPF plug-in SDK (Plugin.Sdk.Wpf): dialogs, the screen, the theme and two controls.
// Plain, and compiled only here: WPF does not run on these machines.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        /// <summary>
        /// The caller waits until the dialog is closed.
        /// </summary>
        Suspended
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows the view model's view in a window on the screen given; the parameters go to the view model.
        /// </summary>
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, IEnumerable<Parameter> parameters)
            where TViewModel : class;

        void ShowNotification(string title, string message, string button);
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        /// <returns>The primary screen's working area.</returns>
        public static Rect GetPrimaryScreen()
        {
            return SystemParameters.WorkArea;
        }
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// The screen that hosts a dialog's view model; its View is the dialog's window.
    /// </summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public RoutingState Router { get; } = new RoutingState();

        public object View { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public sealed class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, IEnumerable<Parameter> parameters)
            where TViewModel : class
        {
            var thread = new Thread(() =>
            {
                var window = new Window
                {
                    Left = screen.Left,
                    Top = screen.Top,
                    Width = screen.Width,
                    Height = screen.Height,
                    WindowStyle = WindowStyle.None
                };
                var view = _scope.Resolve<IViewFor<TViewModel>>();
                view.ViewModel = _scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), new AppRouterScreen { View = window })));
                window.Content = view;
                window.ShowDialog();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (attachingType == ProcessAttachingType.Suspended)
            {
                thread.Join();
            }
        }

        public void ShowNotification(string title, string message, string button)
        {
            var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            var close = new Button { Content = button, Margin = new Thickness(10) };
            close.Click += (sender, args) => window.Close();
            window.Content = new StackPanel { Children = { new TextBlock { Text = message, Margin = new Thickness(10) }, close } };
            window.ShowDialog();
        }
    }

    /// <summary>
    /// A plain light or dark palette for the plug-in's views.
    /// </summary>
    public abstract class ResourceService
    {
        private static readonly Dictionary<string, string> Light = new Dictionary<string, string>
        {
            ["BackgroundBrush"] = "#FFFFFF",
            ["ForegroundBrush"] = "#212121",
            ["AccentBrush"] = "#1976D2"
        };

        private static readonly Dictionary<string, string> Dark = new Dictionary<string, string>
        {
            ["BackgroundBrush"] = "#212121",
            ["ForegroundBrush"] = "#FFFFFF",
            ["AccentBrush"] = "#64B5F6"
        };

        private Dictionary<string, string> _palette;

        protected abstract bool IsDarkTheme { get; }

        protected void Load()
        {
            _palette = IsDarkTheme ? Dark : Light;
        }

        public void SetTheme(ResourceDictionary resources)
        {
            foreach (var colour in _palette)
            {
                resources[colour.Key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colour.Value));
            }
        }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public class TouchInputWithDescription : TextBox
    {
    }

    public class StatusPanel : StatusBar
    {
    }
}
