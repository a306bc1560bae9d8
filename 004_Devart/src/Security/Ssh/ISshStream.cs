namespace Devart.Security.Ssh
{
	// Implemented by the caller over its socket: c writes, h flushes, i closes.
	internal interface ISshStream
	{
		void c(byte[] buffer, int offset, int count);

		void h();

		void i();
	}
}
