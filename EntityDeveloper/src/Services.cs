using EntityDeveloper.Serialization;

namespace EntityDeveloper
{
	static class Services
	{
		/// <summary>
		/// A new serializer on each call, bound to the given model.
		/// </summary>
		public static ModelSerializer GetModelSerializer(ContextModel model)
		{
			return new ModelSerializer(model);
		}
	}
}
