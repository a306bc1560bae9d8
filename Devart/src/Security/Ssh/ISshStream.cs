namespace Devart.Security.Ssh
{
	// Implemented by the caller over its socket.
	internal interface ISshStream
	{
		void Write(byte[] buffer, int offset, int count);

		void Flush();

		void Close();
	}
}
