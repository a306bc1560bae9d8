using System.Security.Cryptography;

namespace Devart.Cryptography.Devart.Data.PostgreSql193205
{
	internal class k : CryptographicException
	{
		public k(string message)
			: base(message)
		{
		}
	}
}
