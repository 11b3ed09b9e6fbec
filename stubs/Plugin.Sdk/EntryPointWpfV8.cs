// Stand-in for the maker's plug-in SDK (Plugin.Sdk, WPF flavour, for version 8 of the host's API): the plug-in's
// start and end, as the plug-ins built on it use them.
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk
{
    /// <summary>
    /// The class that the host creates: builds the container from the plug-in's assembly, authenticates the plug-in's
    /// user, creates the [Precreation] classes and runs the plug-in; disposing it stops the plug-in and ends them all.
    /// </summary>
    public abstract class EntryPointWpfV8<TPlugin, TConstants> : IDisposable
        where TPlugin : IFrontPlugin, new()
        where TConstants : IGeneralConstantsService, new()
    {
        private readonly TPlugin _plugin = new TPlugin();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Type[] _precreationTypes = new Type[0];

        protected EntryPointWpfV8()
        {
            var logger = GetLoggerConfiguration().CreateLogger();
            Log.Logger = logger;
            var operations = PluginContext.Operations;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterInstance(operations);
            builder.RegisterInstance(PluginContext.Notifications);
            builder.RegisterInstance(operations.AuthenticateByPin(new TConstants().BraratroUserPin));
            builder.RegisterInstance(new GeneralTerminalInfo { TerminalId = operations.GetHostTerminal().Id });
            builder.RegisterType<FileTerminalService>().As<ITerminalService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            _plugin.Configuration(builder);
            PreBuild(builder, GetType().Assembly);
            Container = builder.Build();

            foreach (var type in _precreationTypes)
            {
                Container.Resolve(type);
            }

            _plugin.Run(Container, _subscriptions);
        }

        public IContainer Container { get; }

        protected virtual LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        /// <summary>
        /// Registers the plug-in's concrete classes as themselves and their interfaces; configuration services also as
        /// their base type, and these and the [Precreation] classes as single instances.
        /// </summary>
        public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Where WPF is absent (Mono) its views don't load: the rest is registered.
                types = ex.Types.Where(type => type != null).ToArray();
            }

            types = types.Where(type => type.IsClass && !type.IsAbstract).ToArray();
            builder.RegisterTypes(types).AsSelf().AsImplementedInterfaces();
            builder.RegisterTypes(types.Where(IsConfigurationService).ToArray()).AsSelf().As(type => type.BaseType).SingleInstance();
            _precreationTypes = types.Where(type => type.IsDefined(typeof(PrecreationAttribute), false)).ToArray();
            builder.RegisterTypes(_precreationTypes).AsSelf().AsImplementedInterfaces().SingleInstance();
            return builder;
        }

        public void Dispose()
        {
            _plugin.Stop(Container);
            _subscriptions.Dispose();
            Container.Dispose();
        }

        private static bool IsConfigurationService(Type type)
        {
            return type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(RemoteConfigurationService<>);
        }
    }
}
