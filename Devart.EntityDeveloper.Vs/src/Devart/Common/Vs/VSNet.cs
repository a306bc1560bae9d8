using System;
using EnvDTE;

namespace Devart.Common.Vs
{
	static class VSNet
	{
		/// <summary>
		/// The hosting Visual Studio's automation object; the add-item wizard sets it when VS starts it.
		/// </summary>
		public static DTE Dte { get; set; }

		/// <summary>
		/// From the DTE's Version ("17.0" is VS 2022); versions beyond the list count as the newest.
		/// </summary>
		public static VsVersion GetVsVersion()
		{
			int major = new Version(Dte.Version).Major;
			switch (major)
			{
				case 11: return VsVersion.VsNet2012;
				case 12: return VsVersion.VsNet2013;
				case 14: return VsVersion.VsNet2015;
				case 15: return VsVersion.VsNet2017;
				case 16: return VsVersion.VsNet2019;
				default: return major < 11 ? VsVersion.VsNet2010 : VsVersion.VsNet2022;
			}
		}

		/// <summary>
		/// VS's TargetFramework number, major &lt;&lt; 16 | build &lt;&lt; 8 | minor, as (0, major, minor, build):
		/// 262406 (0x40106) is (0,4,6,1), 262663 (0x40207) is (0,4,7,2).
		/// </summary>
		public static Version ParseMonikerToVersion(int moniker)
		{
			return new Version((moniker >> 24) & 0xFF, (moniker >> 16) & 0xFF, moniker & 0xFF, (moniker >> 8) & 0xFF);
		}
	}
}
