/*
 * Declares no members, so implementing it adds nothing to a type's surface.
 */
namespace Devart.Cryptography.PKI
{
	internal interface IKeyOperations
	{
	}
}
