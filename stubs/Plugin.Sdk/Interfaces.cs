// Stand-in for the maker's plug-in SDK (Plugin.Sdk): the contracts and models that the plug-in implements or reads.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// The plug-in's own part of the start and the end.
    /// </summary>
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);

        /// <summary>
        /// Registers the plug-in's services before the container is built.
        /// </summary>
        void Configuration(ContainerBuilder builder);

        /// <summary>
        /// Runs the plug-in once the container is built; what it adds to the subscription ends with the plug-in.
        /// </summary>
        void Run(IContainer container, CompositeDisposable subscription);

        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        /// <summary>
        /// The PIN of the user that the plug-in acts as.
        /// </summary>
        string BraratroUserPin { get; }
    }

    public interface IEventsHandler
    {
    }

    public interface IWorker
    {
    }
}

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// The class is created when the plug-in starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo
    {
        /// <summary>
        /// The host terminal's id.
        /// </summary>
        public Guid TerminalId { get; set; }
    }
}
