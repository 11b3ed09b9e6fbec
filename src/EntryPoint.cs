/*
 * Declares the plugin entry point by binding FrontPlugin and GeneralConstantsService to the WPF
 * base class. It supplies its own logger configuration and passes container pre-building straight
 * to the base.
 */
using System.Reflection;
using Plugin.App.Services;
using Autofac;
using LazyCache;
using Plugin.Sdk;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        /// <summary>
        /// A fresh Serilog configuration with no sinks or minimum level set.
        /// </summary>
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            return base.PreBuild(builder, assembly);
        }
    }
}
