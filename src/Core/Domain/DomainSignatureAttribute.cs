/*
 * Marker attribute with no data; it goes on properties, at most once each.
 */
using System;

namespace JalvaLix.Core.Domain
{
	[Serializable, AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DomainSignatureAttribute : Attribute
	{
		public DomainSignatureAttribute()
		{
		}
	}
}
