/*
 * Supplies the plugin's fixed identity, release and connection settings through
 * IGeneralConstantsService, and every member returns a constant, so nothing here changes at run
 * time.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// PluginLicense and Version are const, so code reading them directly gets the value
        /// compiled into it, while PluginLicenseModuleId and ReleaseVersion hand out the same
        /// values through the interface.
        /// </summary>
        public const int PluginLicense = 21016318;
        public const string Version = "0.7.5.1";
        public int PluginLicenseModuleId => PluginLicense;
        public string BraratroUserPin => "<user-pin>";
        public string ReleaseVersion => Version;
        public string SentryDsn => "https://<sentry-key>@sentry.example/59";
        public string ElkUrl => "https://elk.example";
        public string ProjectName => "braratro-auto-delivery-closing";
        public string ReleaseType => "dev";
        public string AppMetricaToken => "<appmetrica-token>";
        public string ComponentKey => "braratro-auto-delivery-closing";
        public string ComponentToken => "<component-token>";
        public bool MqConnection => true;
        public int ConectionInterval => 100;
    }
}
