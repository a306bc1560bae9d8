namespace EntityDeveloper
{
	/// <summary>
	/// The project's target; members of one family are ordered by version, so they compare.
	/// </summary>
	enum TargetFramework
	{
		Net40,
		Net451,
		Net452,
		Net5,
		NetCoreApp10,
		NetCoreApp20,
		NetCoreApp21,
		NetCoreApp22,
		NetCoreApp30,
		NetCoreApp31,
		WindowsPhone,
		Silverlight5
	}
}
