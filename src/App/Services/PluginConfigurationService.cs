/*
 * Reads the plugin's rule configuration through the remote configuration base and fills gaps with
 * defaults. Load takes whatever the base returns and replaces each of four missing rule sections
 * (the courier and self-delivery duration and cancel rules) with the inactive default built by
 * GetDefaultConfig. It writes the config back through Save only if at least one section was
 * filled. Every default rule is switched off with zero times, so a backfilled section changes no
 * behaviour until it is enabled.
 */
using System;
using LazyCache;
using Plugin.App.Models.Config;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public class PluginConfigurationService : RemoteConfigurationService<PluginConfig>
    {
        public PluginConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger) : base(terminalService, terminalInfo, appCache, logger)
        {
        }

        /// <summary>
        /// Name of the stored config file that the base class reads and writes; changing it points
        /// the plugin at a different file.
        /// </summary>
        protected override string ConfigFileName => "auto_delivery_closing_config.json";

        public override PluginConfig Load()
        {
            PluginConfig config = base.Load();
            // Tracks whether any section was backfilled, so the config is saved at most once per
            // Load however many sections were missing; for example, with both duration rules
            // missing, two defaults are assigned and Save runs once.
            bool needSave = false;
            if (config.DeliveryDurationCloseRule == null)
            {
                // GetDefaultConfig builds a whole new default config on each call, and only the
                // one missing section is taken from it.
                config.DeliveryDurationCloseRule = GetDefaultConfig().DeliveryDurationCloseRule;
                needSave = true;
            }

            if (config.DeliverySessionCancelCloseRule == null)
            {
                config.DeliverySessionCancelCloseRule = GetDefaultConfig().DeliverySessionCancelCloseRule;
                needSave = true;
            }

            if (config.SelfDeliveryDurationCloseRule == null)
            {
                config.SelfDeliveryDurationCloseRule = GetDefaultConfig().SelfDeliveryDurationCloseRule;
                needSave = true;
            }

            if (config.SelfDeliverySessionCancelCloseRule == null)
            {
                config.SelfDeliverySessionCancelCloseRule = GetDefaultConfig().SelfDeliverySessionCancelCloseRule;
                needSave = true;
            }

            // Saving persists the filled sections, so the next Load finds them present and skips
            // the write.
            if (needSave)
            {
                Save(config);
            }

            return config;
        }
        /// <summary>
        /// Returns a freshly built object on every call, so a caller that changes the returned
        /// sections does not affect later defaults.
        /// </summary>
        protected override PluginConfig GetDefaultConfig()
        {
            return new PluginConfig
            {
                DeliverySessionCloseRule = new DeliverySessionCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingOnWayStatus = false,
                    IsClosingDeliveredStatus = false
                },
                DeliveryTimeCloseRule = new DeliveryTimeCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingOnWayStatus = false,
                    IsClosingDeliveredStatus = false,
                    Time = TimeSpan.Zero
                },
                DeliveryStatusCloseRule = new DeliveryStatusCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingOnWayStatus = false,
                    IsClosingDeliveredStatus = false
                },
                DeliveryDurationCloseRule = new DeliveryDurationCloseRuleConfig
                {
                    IsActive = false,
                    Time = TimeSpan.Zero
                },
                DeliverySessionCancelCloseRule = new DeliverySessionCancelRuleConfig
                {
                    IsActive = false
                },
                SelfDeliverySessionCloseRule = new SelfDeliverySessionCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingCookingStatus = false,
                    IsClosingCookedStatus = false
                },
                SelfDeliveryTimeCloseRule = new SelfDeliveryTimeCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingCookingStatus = false,
                    IsClosingCookedStatus = false,
                    Time = TimeSpan.Zero
                },
                SelfDeliveryStatusCloseRule = new SelfDeliveryStatusCloseRuleConfig
                {
                    IsActive = false,
                    IsClosingCookingStatus = false,
                    IsClosingCookedStatus = false
                },
                SelfDeliveryDurationCloseRule = new SelfDeliveryDurationCloseRuleConfig
                {
                    IsActive = false,
                    Time = TimeSpan.Zero
                },
                SelfDeliverySessionCancelCloseRule = new SelfDeliverySessionCancelRuleConfig
                {
                    IsActive = false
                }
            };
        }
    }
}
