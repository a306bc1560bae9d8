using System;
using System.ComponentModel;

namespace Devart.Common.Devart.Data.PostgreSql193205
{
	internal class b : PropertyDescriptor
	{
		private readonly Type componentType;

		private readonly Type propertyType;

		private readonly bool isReadOnly;

		private bool refreshOnChange;

		public b(string name, Type componentType, Type propertyType, bool isReadOnly, Attribute[] attributes)
			: base(name, attributes)
		{
			this.componentType = componentType;
			this.propertyType = propertyType;
			this.isReadOnly = isReadOnly;
		}

		public void a(bool refreshOnChange)
		{
			this.refreshOnChange = refreshOnChange;
		}

		public override Type ComponentType => componentType;

		public override Type PropertyType => propertyType;

		public override bool IsReadOnly => isReadOnly;

		public override bool CanResetValue(object component)
		{
			return ((x)component).ShouldSerialize(DisplayName);
		}

		public override object GetValue(object component)
		{
			object value;
			return ((x)component).TryGetValue(DisplayName, out value) ? value : null;
		}

		public override void ResetValue(object component)
		{
			((x)component).Remove(DisplayName);
			Refresh((x)component);
		}

		public override void SetValue(object component, object value)
		{
			((x)component)[DisplayName] = value;
			Refresh((x)component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return ((x)component).ShouldSerialize(DisplayName);
		}

		private void Refresh(x builder)
		{
			if (refreshOnChange)
			{
				builder.BrowsableConnectionString = builder.BrowsableConnectionString;
			}
		}
	}
}
