using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace EntityDeveloper.Serialization
{
	/// <summary>
	/// The settings and model file format: a root element EntityDeveloper. An item is stored as an
	/// element whose attributes are its public settable string, bool and enum properties, each one
	/// left out while it has the value a new item has.
	/// </summary>
	class ModelSerializerBase
	{
		protected const string RootElement = "EntityDeveloper";

		protected static XElement ToElement(string name, object item)
		{
			var element = new XElement(name);
			var defaults = Activator.CreateInstance(item.GetType());
			foreach (var property in GetStoredProperties(item))
			{
				var value = property.GetValue(item, null);
				if (value != null && !value.Equals(property.GetValue(defaults, null)))
					element.SetAttributeValue(property.Name, value is bool ? value.ToString().ToLowerInvariant() : value.ToString());
			}
			return element;
		}

		protected static T FromElement<T>(XElement element, T item)
		{
			foreach (var property in GetStoredProperties(item))
			{
				var value = (string)element.Attribute(property.Name);
				if (value == null)
					continue;
				if (property.PropertyType == typeof(string))
					property.SetValue(item, value, null);
				else if (property.PropertyType == typeof(bool))
					property.SetValue(item, bool.Parse(value), null);
				else
					property.SetValue(item, Enum.Parse(property.PropertyType, value), null);
			}
			return item;
		}

		static IEnumerable<PropertyInfo> GetStoredProperties(object item)
		{
			return item.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
				&& (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType.IsEnum));
		}
	}
}
