using System;
using System.ComponentModel;

namespace Devart.Common.Devart.Data.PostgreSql193205
{
	[AttributeUsage(AttributeTargets.All)]
	internal class a : DescriptionAttribute
	{
		public a(string key)
			: base(d.a(key))
		{
		}
	}
}
