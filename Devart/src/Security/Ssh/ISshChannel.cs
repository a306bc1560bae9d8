/*
 * A channel: its data writer, outbound data, EOF and close.
 */
namespace Devart.Security.Ssh
{
	internal interface ISshChannel
	{
		ISshDataWriter GetWriter();

		void Write(byte[] data, int offset, int count);

		void SendEof();

		void Close();
	}
}
