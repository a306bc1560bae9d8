namespace Devart.Security.Ssh
{
	internal interface ISshChannel
	{
		ISshDataWriter h();

		void Write(byte[] data, int offset, int count);

		void SendEof();

		void Close();
	}
}
