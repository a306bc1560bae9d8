/*
 * SSH authentication types, numbered from zero in declaration order.
 */
namespace Devart.Data.PostgreSql
{
  internal enum SshAuthenticationType
  {
    Password,
    PublicKey,
    KeyboardInteractive
  }
}
