namespace Devart.Security.Ssh
{
	// Takes what arrives on a channel; implemented by the caller.
	internal interface ISshDataWriter
	{
		void OnData(byte[] data, int offset, int count);

		void OnEof();

		// The channel is closed; reason is null unless the open failed.
		void OnClose(string reason);
	}
}
