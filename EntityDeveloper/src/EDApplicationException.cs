using System;

namespace EntityDeveloper
{
	/// <summary>
	/// An error for the user: CommandBase.Execute prints its message without the type name.
	/// </summary>
	class EDApplicationException : Exception
	{
		public EDApplicationException(string message) : base(message)
		{
		}
	}
}
