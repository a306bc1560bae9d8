using System;

namespace Devart.Security.Ssh
{
	// The host's callbacks, implemented by the caller.
	internal interface ISshChannelAcceptor
	{
		// Keyboard-interactive prompts: fill responses.
		void a(string name, string instruction, string[] prompts, string[] responses);

		// IGNORE data.
		void a(byte[] data);

		// DEBUG message.
		void a(bool alwaysDisplay, byte[] message);

		void a(Exception exception, string message);

		// The server disconnected or the socket ended.
		void a();

		// A packet nobody handles, or a global request's failure: its type and the rest.
		void a(byte type, byte[] data);

		// A forwarded-tcpip channel offered by the server.
		ChannelOpenResult a(string connectedHost, int connectedPort, string originHost, int originPort);

		// The accepted channel, before its confirmation is sent.
		void a(ISshDataWriter writer, ISshChannel channel);
	}
}
