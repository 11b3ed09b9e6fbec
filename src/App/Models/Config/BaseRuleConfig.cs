/*
 * Shared base giving each rule config an IsActive flag.
 */
namespace Plugin.App.Models.Config
{
	public class BaseRuleConfig
	{
		public bool IsActive { get; set; }
	}
}
