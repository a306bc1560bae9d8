/*
 * Protocol versions; Undefined is the default zero value.
 */
namespace Devart.Data.PostgreSql
{
  internal enum ProtocolVersion
  {
    Undefined,
    Ver20,
    Ver30
  }
}
