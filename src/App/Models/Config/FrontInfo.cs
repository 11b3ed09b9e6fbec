/*
 * Plain data holder for a version string, a terminal's Guid and name, and a terminals group's Guid
 * and name.
 */
using System;

namespace Plugin.App.Models.Config
{
	public class FrontInfo
	{
		public string Version { get; set; }

		public Guid TerminalId { get; set; }

		public string TerminalName { get; set; }

		public Guid TerminalsGroupId { get; set; }

		public string TerminalsGroupName { get; set; }
	}
}
