/*
 * Opens the plugin's configurator dialog on the primary screen, building its view model through
 * the dialog service.
 */
using Autofac;
using Plugin.App.Interface;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;
        public ViewService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void ShowConfigurator(IViewManager viewManager)
        {
            // Autofac named parameters are matched by parameter name, so the string "viewManager"
            // must stay equal to the view model's constructor parameter name.
            _dialogService.ShowDialog<ConfiguratorViewModel>(ProcessAttachingType.Suspended,
                ScreenHelper.GetPrimaryScreen(),
                new NamedParameter[]
                {
                    new NamedParameter("viewManager", viewManager)
                }
            );
        }
    }
}
