using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Devart.Common
{
	internal static class SecureStringHelper
	{
		// The text's bytes, passed through a SecureString whose unmanaged copy is zeroed after use.
		public static byte[] GetBytes(string text)
		{
			using (SecureString secure = new SecureString())
			{
				foreach (char c in text)
				{
					secure.AppendChar(c);
				}
				IntPtr pointer = Marshal.SecureStringToGlobalAllocAnsi(secure);
				try
				{
					byte[] bytes = new byte[secure.Length];
					Marshal.Copy(pointer, bytes, 0, bytes.Length);
					return bytes;
				}
				finally
				{
					Marshal.ZeroFreeGlobalAllocAnsi(pointer);
				}
			}
		}
	}
}
