/*
 * Groups one settings object per close or cancel rule, split into courier delivery and
 * self-delivery variants, as the shape stored in XML or JSON. The services read these rules
 * through IPluginConfig without null checks, so each rule they touch must be set.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Plugin.App.Models.Config
{
	public class PluginConfig : IPluginConfig
	{
		public DeliverySessionCloseRuleConfig DeliverySessionCloseRule { get; set; }
		public DeliveryTimeCloseRuleConfig DeliveryTimeCloseRule { get; set; }
		public DeliveryStatusCloseRuleConfig DeliveryStatusCloseRule { get; set; }
		public DeliveryDurationCloseRuleConfig DeliveryDurationCloseRule { get; set; }
		public DeliverySessionCancelRuleConfig DeliverySessionCancelCloseRule { get; set; }
		public SelfDeliverySessionCloseRuleConfig SelfDeliverySessionCloseRule { get; set; }
		public SelfDeliveryTimeCloseRuleConfig SelfDeliveryTimeCloseRule { get; set; }
		public SelfDeliveryStatusCloseRuleConfig SelfDeliveryStatusCloseRule { get; set; }
		public SelfDeliveryDurationCloseRuleConfig SelfDeliveryDurationCloseRule { get; set; }
		public SelfDeliverySessionCancelRuleConfig SelfDeliverySessionCancelCloseRule { get; set; }

		/// <summary>
		/// Computed and never serialized: true when either cancel rule is present and active, and a
		/// missing rule counts as inactive, so a null self-delivery rule with an active courier
		/// rule gives true.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public bool IsSessionCancelEnabled => (SelfDeliverySessionCancelCloseRule?.IsActive ?? false) || (DeliverySessionCancelCloseRule?.IsActive ?? false);
	}
}
