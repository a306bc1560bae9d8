/*
 * SSL modes; implicit values follow declaration order, with Allow as zero.
 */
namespace Devart.Data.PostgreSql
{
  internal enum SslMode
  {
    Allow,
    Disable,
    Prefer,
    Require
  }
}
