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

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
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
            return;
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            return;
        }

        public void Stop(IContainer container)
        {}
    }
}
