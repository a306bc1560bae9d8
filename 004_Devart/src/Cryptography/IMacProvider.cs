namespace Devart.Cryptography
{
	internal interface IMacProvider
	{
		byte[] a(byte[] data);

		int b();
	}
}
