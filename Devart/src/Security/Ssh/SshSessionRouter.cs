/*
 * Forwards transport events to an SshUserAuthenticator. Packets go to DispatchPacket. Errors go
 * first to HandleTransportError and then to the acceptor's OnError. The finish signal goes to the
 * acceptor's OnDisconnected.
 */
using System;

namespace Devart.Security.Ssh
{
	internal partial class SshSessionRouter : IPacketHandler, ISshPacketHandler
	{
		private SshUserAuthenticator connection;

		internal SshSessionRouter(SshUserAuthenticator authenticator)
		{
			connection = authenticator;
		}

		public void HandlePacket(SshPacket packet)
		{
			connection.DispatchPacket(packet);
		}

		public void ReportError(Exception exception, string strMessage)
		{
			connection.HandleTransportError(exception, strMessage);
			connection.GetAcceptor().OnError(exception, strMessage);
		}

		public void Finish()
		{
			connection.GetAcceptor().OnDisconnected();
		}
	}
}
