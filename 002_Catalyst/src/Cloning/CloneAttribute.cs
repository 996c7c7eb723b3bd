/*
 * Marks a field, at most once per field, with a CloneType that keeps that enum's default value
 * until set.
 */
using System;
using Catalyst;

namespace Catalyst.Cloning
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class CloneAttribute : Attribute
	{
		private CloneType _clonetype;

		public CloneAttribute()
		{
		}

		public CloneType CloneType
		{
			get { return _clonetype; }
			set { _clonetype = value; }
		}
	}
}
