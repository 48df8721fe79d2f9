/*
 * AutoMapper converter that unboxes an enum to int, so the enum's underlying type must be int.
 */
using System;

using AutoMapper;

namespace Draravo.Helpers
{
	public class EnumToIntTypeConverter : ITypeConverter<Enum, int>
	{
		public int Convert(Enum source, int destination, ResolutionContext context)
		{
			return (int)(object)source;
		}
	}
}
