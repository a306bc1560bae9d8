using System;

namespace Devart.Security.Ssh
{
	// The host's callbacks, implemented by the caller.
	internal interface ISshChannelAcceptor
	{
		// Keyboard-interactive prompts: fill responses.
		void OnPrompts(string name, string instruction, string[] prompts, string[] responses);

		// IGNORE data.
		void OnIgnore(byte[] data);

		// DEBUG message.
		void OnDebug(bool alwaysDisplay, byte[] message);

		void OnError(Exception exception, string message);

		// The server disconnected or the socket ended.
		void OnDisconnected();

		// A packet nobody handles, or a global request's failure: its type and the rest.
		void OnUnhandledPacket(byte type, byte[] data);

		// A forwarded-tcpip channel offered by the server.
		ChannelOpenResult OnForwardedChannelRequest(string connectedHost, int connectedPort, string originHost, int originPort);

		// The accepted channel, before its confirmation is sent.
		void OnChannelAccepted(ISshDataWriter writer, ISshChannel channel);
	}
}
