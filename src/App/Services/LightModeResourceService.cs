/*
 * Theme resource service fixed to the light theme, which loads its resources as soon as it is
 * constructed.
 */
using System.Windows;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    public class LightModeResourceService : ResourceService
    {
        public LightModeResourceService()
        {
            Load();
        }

        protected override bool IsDarkTheme => false;
    }
}
