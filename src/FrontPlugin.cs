/*
 * Hooks the plugin into the host's container lifecycle. Configuration registers one shared
 * LazyCache cache. Run registers a light-mode resource service with Splat and adds a plugins-menu
 * button that opens the configurator. The button's registration goes into the subscription passed
 * to Run, which ties its lifetime to that subscription. Stop does nothing.
 */
using System.Collections.Generic;
using Autofac;

using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Autofac.Core;
using Resto.Front.Api;
using Plugin.Sdk;
using Plugin.Sdk.Interfaces;
using System.Reactive.Linq;
using LazyCache;
using Plugin.App.Services;
using Plugin.App.Extensions;
using Plugin.App.Interface;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        /// <summary>
        /// Returns an empty tag set.
        /// </summary>
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            return new Dictionary<string, string>()
            {
            };
        }

        public void Configuration(ContainerBuilder builder)
        {
            builder
                .Register(_ => new CachingService())
                .As<IAppCache>()
                .SingleInstance();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            // Registered lazily, so the resource service is created on first request and then
            // reused.
            Locator.CurrentMutable.RegisterLazySingleton<ResourceService>(() => new LightModeResourceService());
            subscription.Add(container.Resolve<IOperationService>().AddButtonToPluginsMenu("Настройки автозакрытия доставок", viewManager =>
            {
                // Users who fail the admin check get no configurator, and nothing else happens on
                // their click.
                if (viewManager.CheckAdminPermission())
                {
                    container.Resolve<IViewService>().ShowConfigurator(viewManager);
                }
            }));
        }

        public void Stop(IContainer container)
        {}
    }
}
