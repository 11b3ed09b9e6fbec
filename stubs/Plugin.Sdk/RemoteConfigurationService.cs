// Stand-in for the maker's plug-in SDK (Plugin.Sdk): a configuration kept in a file of the terminal's.
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// A configuration stored as JSON in the terminal's file <see cref="ConfigFileName"/> through the terminal service,
    /// cached once loaded.
    /// </summary>
    public abstract class RemoteConfigurationService<T>
        where T : class
    {
        private readonly ITerminalService _terminalService;
        private readonly GeneralTerminalInfo _terminalInfo;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger)
        {
            _terminalService = terminalService;
            _terminalInfo = terminalInfo;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract string ConfigFileName { get; }

        private string CacheKey => $"{_terminalInfo.TerminalId}/{ConfigFileName}";

        protected abstract T GetDefaultConfig();

        /// <summary>
        /// Reads the stored configuration, or gives the default where none is stored.
        /// </summary>
        public virtual T Load()
        {
            var json = _terminalService.ReadConfigFile(_terminalInfo.TerminalId, ConfigFileName);
            if (json == null)
            {
                _logger.Information("No {FileName} is stored: the default configuration is used.", ConfigFileName);
                return GetDefaultConfig();
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Stores the configuration and serves it from then on.
        /// </summary>
        public void Save(T config)
        {
            _terminalService.WriteConfigFile(_terminalInfo.TerminalId, ConfigFileName, JsonConvert.SerializeObject(config, Formatting.Indented));
            _appCache.Add(CacheKey, config);
            _logger.Information("{FileName} is saved.", ConfigFileName);
        }

        /// <summary>
        /// The cached configuration, loaded on first use.
        /// </summary>
        public T Get()
        {
            return _appCache.GetOrAdd(CacheKey, Load);
        }
    }
}
