namespace Devart.Security.Ssh
{
	/// <summary>
	/// Members have no explicit values, so File is 0 and reordering them changes every value.
	/// </summary>
	internal enum StorageType
	{
		File,
		WinStorage,
		Resource,
		Binary,
		Memory
	}
}
