namespace Devart.Common.Vs
{
	/// <summary>
	/// Visual Studio versions, ordered so they compare.
	/// </summary>
	enum VsVersion
	{
		VsNet2010,
		VsNet2012,
		VsNet2013,
		VsNet2015,
		VsNet2017,
		VsNet2019,
		VsNet2022
	}
}
