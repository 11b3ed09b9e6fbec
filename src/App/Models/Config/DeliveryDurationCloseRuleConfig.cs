/*
 * Courier duration rule: a TimeSpan Time that XML and JSON store as text under the name Time,
 * through TimeString.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Plugin.App.Models.Config
{
	public class DeliveryDurationCloseRuleConfig : BaseRuleConfig
	{
		[XmlIgnore]
		[JsonIgnore]
		public TimeSpan Time { get; set; }

		[Browsable(false)]
		[XmlElement(DataType = "duration", ElementName = "Time")]
		[JsonProperty(PropertyName = "Time")]
		public string TimeString
		{
			get
			{
				return Time.ToString();
			}
			set
			{
				// Null or empty gives TimeSpan.Zero, "00:45:00" gives 45 minutes, and malformed
				// text throws.
				Time = string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value);
			}
		}
	}
}
