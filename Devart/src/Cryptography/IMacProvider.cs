/*
 * Contract for a MAC: computes a tag over data and reports the tag's length in bytes.
 */
namespace Devart.Cryptography
{
	internal interface IMacProvider
	{
		byte[] ComputeMac(byte[] data);

		int GetMacLength();
	}
}
