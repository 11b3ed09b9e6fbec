// Stand-in for the iikoFront host's plug-in loader: it checks the plug-in's licence module before it creates the
// plug-in. There is no licence server here: the licence stand-in always refuses.
using System;
using System.Reflection;
using Resto.Front.Api.Attributes;

namespace Resto.Front.Api.InMemory
{
    public sealed class PluginLoader
    {
        private readonly InMemoryFront _front;

        public PluginLoader(InMemoryFront front)
        {
            _front = front;
        }

        public IDisposable Plugin { get; private set; }

        /// <returns>What the host says of the start.</returns>
        public string Load(Type entryPointType)
        {
            var moduleId = entryPointType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId;
            if (moduleId == null)
            {
                return $"Plug-in {entryPointType.FullName} names no licence module: not loaded.";
            }

            if (!LicenseServer.Grant(moduleId.Value))
            {
                return $"Licence module {moduleId} is not licensed on this terminal: plug-in {entryPointType.FullName} is not created.";
            }

            PluginContext.Operations = _front;
            PluginContext.Notifications = _front;
            Plugin = (IDisposable)Activator.CreateInstance(entryPointType);
            return $"Plug-in {entryPointType.FullName} is started.";
        }
    }

    /// <summary>
    /// Stand-in for the licence server, which can't be had here: it refuses every module.
    /// </summary>
    public static class LicenseServer
    {
        public static bool Grant(int moduleId)
        {
            return false;
        }
    }
}
