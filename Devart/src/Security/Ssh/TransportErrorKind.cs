namespace Devart.Security.Ssh
{
	internal enum TransportErrorKind
	{
		/// <summary>
		/// None is 0, the default of a field of this type.
		/// </summary>
		None,
		Closed,
		Error
	}
}
