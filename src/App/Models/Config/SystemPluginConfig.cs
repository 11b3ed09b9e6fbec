/*
 * Plain data holder carrying a single organization key string.
 */
namespace Plugin.App.Models.Config
{
	public class SystemPluginConfig
	{
		public string OrganizationKey { get; set; }
	}
}
