/*
 * Receives packets from PacketTransport, then an error report or Finish when the input ends.
 */
using System;

namespace Devart.Security.Ssh
{
	internal interface IPacketHandler
	{
		void HandlePacket(SshPacket packet);

		void ReportError(Exception exception, string strMessage);

		void Finish();
	}
}
