using System.Data.Common;

namespace Devart.Common
{
	internal class x : DbConnectionStringBuilder
	{
		protected string aqx;

		protected string aqy = "";

		protected void a(string keyword, int value)
		{
			base[keyword] = value;
		}

		protected void a(string keyword, bool value)
		{
			base[keyword] = value;
		}

		protected void b(string keyword, string value)
		{
			base[keyword] = value;
		}

		protected void b()
		{
			BrowsableConnectionString = BrowsableConnectionString;
		}

		protected string d()
		{
			return aqx;
		}

		protected string e()
		{
			return aqy;
		}

		protected void b(string command)
		{
			b("Initialization Command", command);
			aqx = command;
		}

		protected void c(string command)
		{
			b("Run Once Command", command);
			aqy = command;
		}

		public virtual bool EquivalentTo(x connectionStringBuilder, bool loginOnly)
		{
			return EquivalentTo(connectionStringBuilder);
		}
	}
}
