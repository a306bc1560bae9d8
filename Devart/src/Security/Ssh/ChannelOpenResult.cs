namespace Devart.Security.Ssh
{
	// The acceptor's answer to an offered channel: accept with a writer, or a reason code and text.
	internal class ChannelOpenResult
	{
		public bool Accepted;

		public ISshDataWriter Writer;

		public int ReasonCode;

		public string Description;
	}
}
