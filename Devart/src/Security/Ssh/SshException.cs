using System;

namespace Devart.Security.Ssh
{
	internal class SshException : Exception
	{
		public SshException(string message)
			: base(message)
		{
		}
	}
}
