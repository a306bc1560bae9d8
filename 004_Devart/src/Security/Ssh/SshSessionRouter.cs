using System;

namespace Devart.Security.Ssh
{
	internal partial class SshSessionRouter : IPacketHandler, ISshPacketHandler
	{
		private SshUserAuthenticator clg;

		internal SshSessionRouter(SshUserAuthenticator authenticator)
		{
			clg = authenticator;
		}

		public void HandlePacket(SshPacket packet)
		{
			clg.DispatchPacket(packet);
		}

		public void ReportError(Exception exception, string strMessage)
		{
			((ErrorReporter)clg).a(exception, strMessage);
			clg.n().a(exception, strMessage);
		}

		public void Finish()
		{
			clg.n().a();
		}
	}
}
