/*
 * Declares an encoding-format enumeration with one member.
 */
namespace Devart.Cryptography.Ed
{
	internal enum EdEncodingFormat
	{
		g
	}
}
