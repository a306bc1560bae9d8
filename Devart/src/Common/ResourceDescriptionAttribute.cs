/*
 * Description attribute whose text comes from ResourceStrings, which returns the key itself when
 * no arguments are given.
 */
using System;
using System.ComponentModel;

namespace Devart.Common
{
	[AttributeUsage(AttributeTargets.All)]
	internal class ResourceDescriptionAttribute : DescriptionAttribute
	{
		public ResourceDescriptionAttribute(string key)
			: base(ResourceStrings.GetString(key))
		{
		}
	}
}
