/*
 * Transaction error behaviors; None is the default zero value.
 */
namespace Devart.Data.PostgreSql
{
  internal enum TransactionErrorBehavior
  {
    None,
    RollbackTransaction
  }
}
