/*
 * Writes one boolean; PacketBuffer writes it as a single byte.
 */
namespace Devart.Security.Ssh
{
	internal interface IBooleanWriter
	{
		void WriteBoolean(bool value);
	}
}
