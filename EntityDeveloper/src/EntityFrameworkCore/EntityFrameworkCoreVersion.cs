/*
 * The EF Core versions that an EF Core model's settings can target.
 */
namespace EntityDeveloper.EntityFrameworkCore
{
	enum EntityFrameworkCoreVersion
	{
		EntityFrameworkCore10,
		EntityFrameworkCore22,
		EntityFrameworkCore30,
		EntityFrameworkCore50
	}
}
