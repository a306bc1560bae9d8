/*
 * A ContextModel with no added members; EdConfiguration creates it for Telerik Data Access.
 */
namespace EntityDeveloper.DataAccess
{
	class DataAccessContextModel : ContextModel
	{
	}
}
