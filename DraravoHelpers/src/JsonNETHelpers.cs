using System;
using System.Web;

using Newtonsoft.Json;

namespace Draravo.Helpers
{
	public static class JsonNETHelpers
	{
		// Replace, so that lists that a model starts with are not kept beside those that are read.
		private static readonly JsonSerializerSettings _inställningar = new JsonSerializerSettings
		{
			Converters = new JsonConverter[] { new IHtmlStringConverter() }
			, ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static string Serialisera(this object objekt, bool indenterat)
		{
			return JsonConvert.SerializeObject(objekt, indenterat ? Formatting.Indented : Formatting.None, _inställningar);
		}

		public static T Deserialisera<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json, _inställningar);
		}

		/// <summary>
		/// Skriver en IHtmlString som dess sträng. Läsning stöds inte.
		/// </summary>
		public class IHtmlStringConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => typeof(IHtmlString).IsAssignableFrom(objectType);

			public override bool CanRead => false;

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(((IHtmlString)value)?.ToHtmlString());
			}
		}
	}
}
