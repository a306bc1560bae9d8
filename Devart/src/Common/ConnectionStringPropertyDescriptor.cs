/*
 * Property descriptor that exposes one keyword of a ConnectionStringBuilderBase, using its
 * DisplayName as the keyword, so a property grid reads, sets and resets the builder's entries
 * directly. After a set or a reset it re-assigns BrowsableConnectionString on the builder, but
 * only when refresh is turned on.
 */
using System;
using System.ComponentModel;

namespace Devart.Common
{
	internal class ConnectionStringPropertyDescriptor : PropertyDescriptor
	{
		private readonly Type componentType;

		private readonly Type propertyType;

		private readonly bool isReadOnly;

		/// <summary>
		/// Stays false until SetRefreshOnChange is called.
		/// </summary>
		private bool refreshOnChange;

		public ConnectionStringPropertyDescriptor(string name, Type componentType, Type propertyType, bool isReadOnly, Attribute[] attributes)
			: base(name, attributes)
		{
			this.componentType = componentType;
			this.propertyType = propertyType;
			this.isReadOnly = isReadOnly;
		}

		public void SetRefreshOnChange(bool refreshOnChange)
		{
			this.refreshOnChange = refreshOnChange;
		}

		public override Type ComponentType => componentType;

		public override Type PropertyType => propertyType;

		public override bool IsReadOnly => isReadOnly;

		public override bool CanResetValue(object component)
		{
			// A value can be reset exactly when the builder reports that it would serialize the
			// keyword.
			return ((ConnectionStringBuilderBase)component).ShouldSerialize(DisplayName);
		}

		public override object GetValue(object component)
		{
			object value;
			// An absent keyword reads as null instead of throwing.
			return ((ConnectionStringBuilderBase)component).TryGetValue(DisplayName, out value) ? value : null;
		}

		/// <summary>
		/// Resetting removes the keyword, so the builder no longer holds any value for it.
		/// </summary>
		public override void ResetValue(object component)
		{
			((ConnectionStringBuilderBase)component).Remove(DisplayName);
			Refresh((ConnectionStringBuilderBase)component);
		}

		/// <summary>
		/// Every component passed in must be a ConnectionStringBuilderBase; otherwise the casts
		/// throw InvalidCastException.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			((ConnectionStringBuilderBase)component)[DisplayName] = value;
			Refresh((ConnectionStringBuilderBase)component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return ((ConnectionStringBuilderBase)component).ShouldSerialize(DisplayName);
		}

		private void Refresh(ConnectionStringBuilderBase builder)
		{
			if (refreshOnChange)
			{
				builder.BrowsableConnectionString = builder.BrowsableConnectionString;
			}
		}
	}
}
