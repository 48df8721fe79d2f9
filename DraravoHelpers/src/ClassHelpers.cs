using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Mvc;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Web;
using AngleSharp.Html.Dom;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Draravo.Helpers;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Draravo.Helpers
{
	public static class ClassHelpers
	{

		/// <summary>
		/// Marks a value that is already HTML. _fixaVidBehovTillNamnOchVärde strips the prefix and
		/// inserts the value without encoding.
		/// </summary>
		public const string ObjectAsHtmlTable_ValueIsHtmlPrefix = "$Html:";

		/// <summary>
		/// A field is tried before a property of the same name, and public, non-public and static
		/// members all count. Throws ArgumentException if neither exists.
		/// </summary>
		public static object GetFieldOrPropertyValue(object instance, string name)
		{
			if(instance == null)
				throw new ArgumentNullException("instance");

			var _type = instance.GetType();
			var _flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

			FieldInfo _fieldinfo = _type.GetField(name, _flags);
			if(_fieldinfo == null)
			{
				PropertyInfo _propertyinfo = _type.GetProperty(name, _flags);
				if(_propertyinfo == null)
				{
					throw new ArgumentException(string.Format("Hittar varken ett field eller en property med namnet '{0}' i typen '{1}'.", name, _type.FullName));
				}
				return _propertyinfo.GetValue(instance, null);
			}
			return _fieldinfo.GetValue(instance);
		}



		/// <summary>
		/// Without the flag, nvc[key] joins several values with commas, e.g. "a,b". With the flag,
		/// a single value stays a string and several become a string[].
		/// </summary>
		public static Dictionary<string, object> NameValueCollectionToDictionary(NameValueCollection nvc, bool handleMultipleValuesPerKey = false)
		{
			Dictionary<string, object> nvcAsDict = new Dictionary<string, object>();
			foreach(string key in nvc.Keys)
			{
				if(handleMultipleValuesPerKey)
				{
					string[] values = nvc.GetValues(key);
					if(values.Length == 1)
					{
						nvcAsDict.Add(key, values[0]);
					}
					else
					{
						nvcAsDict.Add(key, values);
					}
				}
				else
				{
					nvcAsDict.Add(key, nvc[key]);
				}
			}

			return nvcAsDict;
		}

		/// <summary>
		/// Skapar en deep-clone av objektet. Syftet är att ändra objektet utan att ändra ursprungstypen (objektet som skickas in som parameter).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static T DeepCopy<T>(T obj)
		{
			// Checks only the outer type. A non-serializable member deeper in the graph fails
			// inside Serialize instead, and a null obj fails at GetType.
			if(!obj.GetType().IsSerializable)
			{
				throw new System.ArgumentException("This method will work only if the class to be copied, as well as all classes referenced by it (directly or indirectly), are serializable.");
			}

			using(var ms = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Serialize(ms, obj);
				ms.Position = 0;

				// The round trip gives an independent graph in which references shared inside the
				// object are still shared.
				return (T)formatter.Deserialize(ms);
			}
		}

		/// <summary>
		/// Metoden returnerar ev. attributet 'Description', 
		/// annars returneras istället enumvariabelns namn.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string GetEnumDescriptionOrName(this Enum value)
		{
			// Expects a value that has its own named member in the enum.
			var _fieldInfo = value.GetType().GetField(value.ToString());

			var _attributes =
				(DescriptionAttribute[])_fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

			if(_attributes != null && _attributes.Length > 0) return _attributes[0].Description;
			else return value.ToString();
		}

		/// <summary>
		/// Returnerar Enum-värdet för ett givet sträng-namn.
		/// </summary>
		/// <param name="enumNamn"></param>
		/// <returns></returns>
		public static Tsource Enumvärde<Tsource>(this string enumNamn)
		{
			// lyckades is set when the name is empty or cannot be parsed. Both cases fall back to
			// a member named "Null" (any case), or to default(Tsource) if there is none.
			var returvärde = default(Tsource);
			var lyckades = false;

			if(enumNamn.IsNullOrWhiteSpace())
			{
				lyckades = true;
			}
			else
			{
				try
				{
					// Parsing ignores case and also accepts numeric strings, e.g. "7" gives the
					// value 7.
					returvärde = (Tsource) Enum.Parse(typeof(Tsource), enumNamn, true);
				}
				catch
				{
					lyckades = true;
				}
			}

			if(lyckades)
			{
				try
				{
					returvärde = (Tsource) Enum.Parse(typeof(Tsource), "Null", true);
				}
				catch
				{
					returvärde = default(Tsource);
				}
			}

			return returvärde;
		}

		public static IEnumerable<T> EnumToList<T>()
		{

			Type _enumType = typeof(T);

			// Can't use type constraints on value types, so have to do check like this
			if(_enumType.BaseType != typeof(Enum))
				throw new ArgumentException("T must be of type System.Enum");

			Array _enumValArray = Enum.GetValues(_enumType);

			List<T> _enumValList = new List<T>(_enumValArray.Length);

			// Each value is read as int and parsed back from its number, so the enum's underlying
			// type must be int.
			foreach(int i in _enumValArray)
			{
				_enumValList.Add((T)Enum.Parse(_enumType, i.ToString()));
			}

			return _enumValList;
		}


		public static bool ToStringMethodIsOverridden(this Type type)
		{
			// Overloads such as ToString(string) drop out because their base definition is not on
			// object, leaving only the parameterless ToString.
			var _toStringMethodInfo = type.GetMethods()
								 .Single(_isObjectToStringMethod);

			return !_toStringMethodInfo.DeclaringType.Equals(typeof(object));
		}

		static bool _isObjectToStringMethod(MethodInfo m)
		{
			return m.Name == "ToString"
				&& m.GetBaseDefinition().DeclaringType.Equals(typeof(object));
		}

		static bool IsNullable<T>(T obj)
		{
			if(System.Collections.Generic.EqualityComparer<T>.Default.Equals(obj, default(T)))
				return true; //?? is null
			else
			{
				Type type = typeof(T);

				//? Reference types are always nullable.
				if(!type.IsValueType)
					return true;

				// Nullable<T>
				if(Nullable.GetUnderlyingType(type) != null)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Reference types and Nullable&lt;T&gt; count as nullable, and every other value type does
		/// not.
		/// </summary>
		static bool IsNullable(this Type type)
		{
			//? Reference types are always nullable.
			if(!type.IsValueType)
				return true;

			// Nullable<T>
			if(Nullable.GetUnderlyingType(type) != null)
				return true;

			return false;
		}

		/// <summary>
		/// Lägger till en property med värdet value, och returnerar den uppdaterade dictionary med den nya propertyn.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static IDictionary<string, object> AddProperty(
			this object obj
			, string name
			, object value)
		{
			// Throws ArgumentException if obj already has a property with this name.
			var dictionary = obj.ToDictionary();
			dictionary.Add(name, value);
			return dictionary;
		}

		public static IDictionary<string, object> ToDictionary(this object obj)
		{
			IDictionary<string, object> output = new Dictionary<string, object>();
			// Uses TypeDescriptor's public properties, so anonymous objects work, e.g. new { Id =
			// 1 } gives {"Id": 1}.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);

			foreach(PropertyDescriptor property in properties)
			{
				output.Add(property.Name, property.GetValue(obj));
			}

			return output;
		}

		/// <summary>
		/// Both objects are serialized with the same settings so that their token streams line up.
		/// The second object supplies the old values.
		/// </summary>
		public static string ObjectAsHtmlTable<Tsource>(
			Tsource objektet
			, Tsource visaÄndringarJämförtMedObjektet = null
			, bool döljTommaOchOändradeVärden = false
			)
			where Tsource : class
		{
			var _serializerSettings = new JsonSerializerSettings()
			{
				Converters = new[] { new SpecialIHtmlStringConverter() }
				, TypeNameHandling = TypeNameHandling.None
				, PreserveReferencesHandling = PreserveReferencesHandling.None
				, NullValueHandling = NullValueHandling.Include
				, Formatting = Formatting.Indented
				, DefaultValueHandling = DefaultValueHandling.Include
				, ReferenceLoopHandling = ReferenceLoopHandling.Ignore
				, DateFormatHandling = DateFormatHandling.IsoDateFormat
				, DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
				, StringEscapeHandling = StringEscapeHandling.Default
			};
			var _serializer = JsonSerializer.CreateDefault(_serializerSettings); //# Använd denna istället... så att vi kan sätta egenskaperna i metoden ovan...

			JToken _nuvarandeObjektet = JToken.FromObject(
				objektet
				, _serializer
			);

			JToken _ändradeObjektet = null;
			if(visaÄndringarJämförtMedObjektet != null)
			{
				_ändradeObjektet = JToken.FromObject(
					visaÄndringarJämförtMedObjektet
					, _serializer
				);
			}

			return _byggTabellenRekursivt(_nuvarandeObjektet, _ändradeObjektet, döljTommaOchOändradeVärden);
		}

		/// <param name="nya"></param>
		/// <param name="gamla"></param>
		/// <param name="döljTommaOchOändradeVärden">
		/// Döljer null/tomma värden som inte ändrats.
		/// </param>
		/// <returns></returns>
		static string _byggTabellenRekursivt(JToken nya, JToken gamla = null, bool döljTommaOchOändradeVärden = false)
		{
			string lbr = Environment.NewLine;

			var visaÄndringarJämförtMedObjektet = gamla != null;

			// The third column appears only when there is an old object to compare with.
			var _htmlTabellen =
				"<table class=\"objekttabell\">" + lbr
				+ "\t<thead>\r\n\t\t<tr>\r\n\t\t\t" +
					"<th><p>Namn</p></th>\r\n\t\t\t" +
					"<th><p>Värde</p></th>\r\n" +
				(
					visaÄndringarJämförtMedObjektet
					? "\t\t\t<th><p>Gamla värdet (om det ändrats)</p></th>\r\n"
					: ""
				) + "\r\n" +
				"\t\t</tr>\r\n\t</thead>\r\n" +
				"\r\n\t<tbody>\r\n";

			using(var _nyaReaderen = new JTokenReader(nya))
			using(var _gamlaReaderen = visaÄndringarJämförtMedObjektet ? new JTokenReader(gamla) : null)
			{
				string _namnet = null;
				string _värdet = string.Empty;
				string _ändratVärde = string.Empty;
				string _cssKlass = string.Empty;

				bool _ändradeVärdet = false;
				bool _anteckna = false;

				int räknare = 0;

				// Move to first token.
				_nyaReaderen.Read();
				if(visaÄndringarJämförtMedObjektet)
					_gamlaReaderen.Read();

				while(_nyaReaderen.Read())
				{
					// Move to correlated token from gammal version
					if(visaÄndringarJämförtMedObjektet)
						_gamlaReaderen.Read();

					// Counts every token read in this table, not array positions. Nameless values
					// are labelled with this count.
					räknare += 1;

					switch(_nyaReaderen.TokenType)
					{
						case JsonToken.StartObject:
						case JsonToken.StartArray:
							{
								if(_namnet == null)
									_namnet = _indexeratNamn(räknare);

								// Bygg en egen tabell rekursivt för objektet/listan och hoppa sedan förbi det i readern.
								_värdet = ClassHelpers.ObjectAsHtmlTable_ValueIsHtmlPrefix + _byggTabellenRekursivt(_nyaReaderen.CurrentToken, null, döljTommaOchOändradeVärden);
								// Skip moves to the matching end token, so the loop continues
								// after the container.
								_nyaReaderen.Skip();

								if(visaÄndringarJämförtMedObjektet)
								{
									// An old reader that stands on no container (a value, or past a shorter list) gives an empty table.
									var _gamlaToken = _gamlaReaderen.TokenType == JsonToken.StartObject || _gamlaReaderen.TokenType == JsonToken.StartArray ? _gamlaReaderen.CurrentToken : JValue.CreateNull();
									_ändratVärde = ClassHelpers.ObjectAsHtmlTable_ValueIsHtmlPrefix + _byggTabellenRekursivt(_gamlaToken, null, döljTommaOchOändradeVärden);

									//# Jämför objektet som en html-tabell, istället för att jämföra dess egenskaper en och en.
									if(!_ändratVärde.Equals(_värdet))
									{
										_ändradeVärdet = true;
									}
									else
									{
										_ändratVärde = "";
									}

									_gamlaReaderen.Skip();
								}

								_anteckna = true;
								break;
							}
						case JsonToken.EndObject:
						case JsonToken.EndArray:
							{
								//* Slutet av ett objekt, gör ingenting speciellt så vidare.
								break;
							}
						// The name is kept until the next row is written. The trailing colon is
						// part of the names compared below, e.g. "FormularID:".
						case JsonToken.PropertyName:
							{
								//* Skriv ut nyckelns namn, t.ex. "Id: ", alltså <th> i en <tr>.
								_namnet = _nyaReaderen.Value + ":";
								break;
							}
						default:
							{
								if(_namnet == null)
									_namnet = _indexeratNamn(räknare);

								_värdet = _läsVärdet(_nyaReaderen);

								if(visaÄndringarJämförtMedObjektet)
								{
									_ändratVärde = "";
									// These two names never get an old value, so they never mark a
									// row as changed.
									if(_namnet.Equals("InternNot_hkh:") || _namnet.Equals("FormularID:"))
									{
										//# Ändringar av interna noteringar och formulär-id ska ej visas.
									}
									else
									{
										_ändratVärde = _läsVärdet(_gamlaReaderen);
										if(!_ändratVärde.Equals(_värdet))
										{
											_ändradeVärdet = true;
										}
										else
										{
											_ändratVärde = "";
										}
									}

									// Where the old object has a list or an object, the old reader moves past it too.
									_gamlaReaderen.Skip();
								}

								// A row is hidden only when its value is empty and unchanged.
								if(döljTommaOchOändradeVärden && _värdet.IsNullOrWhiteSpace() && !_ändradeVärdet)
								{
									//* Hoppa över denna rad om värdet är tomt.
								}
								else
								{
									_anteckna = true;
								}

								break;
							}
					}

					if(_anteckna)
					{
						// The name is encoded when written, while values are inserted as they are
						// because they are HTML after this step.
						bool ärInterntNot = _fixaVidBehovTillNamnOchVärde(_värdet, out _värdet, _namnet, out _namnet);

						if(visaÄndringarJämförtMedObjektet)
						{
							_fixaVidBehovTillVärde(_ändratVärde, out _ändratVärde);
						}

						// Gives the classes "andrad" and "intern-not", or no class attribute at
						// all when neither applies.
						_cssKlass = (_ändradeVärdet ? " andrad " : "") + (ärInterntNot ? " intern-not " : "");
						_htmlTabellen = _htmlTabellen
							+ "\t\t<tr" + (StringHelpers.IsNullOrWhiteSpace(_cssKlass) ? "" : " class=\"" + _cssKlass.Trim() + "\"") + ">"
							//* Namnet i vänstra kolumnen:
							+ "\r\n\t\t\t\t<td><p>" + WebUtility.HtmlEncode(_namnet) + "</p></td>"
							+ lbr

							//* Aktuellt värde i mittenkolumnen:
							+ "\t\t\t"
							+ "<td" + (StringHelpers.IsNullOrWhiteSpace(_värdet) ? " class=\"tom-cell\"" : "") + ">"
							+ _värdet
							+ "</td>\r\n"

							//* Ev. ändrat värde i högerkolumnen:
							+ "\t"
							+ (
								visaÄndringarJämförtMedObjektet
								? "\t\t\t<td" + (StringHelpers.IsNullOrWhiteSpace(_ändratVärde) ? " class=\"tom-cell\"" : "") + ">" + _ändratVärde + "</td>"
								: ""
							)
							+ "\r\n"
							+ "\t\t\t</tr>" + "\r\n"
							+ "\t";

						// Resets everything so the next row starts without a name, values or a
						// change flag.
						_namnet = null;
						_värdet = string.Empty;
						_ändratVärde = string.Empty;
						_ändradeVärdet = false;
						_anteckna = false;
					}
				}
			}

			_htmlTabellen += "\t</tbody>\r\n</table>";
			return _htmlTabellen;
		}



		/// <summary>
		/// Applies the same value handling to the old-value column, and the name result is
		/// discarded.
		/// </summary>
		private static void _fixaVidBehovTillVärde(string värdet, out string nyaVärdet)
		{
			string namn;
			_fixaVidBehovTillNamnOchVärde(värdet, out nyaVärdet, "", out namn);
		}

		private static bool _fixaVidBehovTillNamnOchVärde(string värdet, out string nyaVärdet, string namnet, out string nyaNamnet)
		{
			nyaNamnet = namnet;
			nyaVärdet = StringHelpers.BoolTillJaNejText(värdet);

			var ärInterntNot = namnet.Equals("InternNot_hkh:");
			if(ärInterntNot)
				nyaNamnet = "Intern not:";

			if(namnet.Equals("FormularID:"))
				nyaNamnet = "Formulär:";

			if((värdet.Replace(ClassHelpers.ObjectAsHtmlTable_ValueIsHtmlPrefix, "")).IsNullOrWhiteSpace())
			{
				nyaVärdet = string.Empty;
			}

			//# Om värdet redan är html, t.ex. en html-tabell.
			if(värdet.StartsWith(ObjectAsHtmlTable_ValueIsHtmlPrefix, StringComparison.Ordinal))
			{
				nyaVärdet = värdet.Substring(ObjectAsHtmlTable_ValueIsHtmlPrefix.Length);
			}
			else
			{
				//# Hanteras som vanliga textrader eller som intern-not...
				if(ärInterntNot)
				{
					nyaVärdet = värdet.TillKomplettHtml().ToString();
				}
				else if(!StringHelpers.IsNullOrWhiteSpace(nyaVärdet))
				{
					//# Hanteras som en vanlig textrad.
					nyaVärdet = "<p>" + WebUtility.HtmlEncode(nyaVärdet) + "</p>";
				}
			}

			return ärInterntNot;
		}



		/// <summary>
		/// Wraps content in &lt;p&gt; unless it already starts with "&lt;p" (in any case), and adds
		/// the prefix so the table inserts it as HTML. It is written as a raw value, which no plain
		/// string gives, so only these values count as HTML. Empty content is written as "".
		/// </summary>
		public class SpecialIHtmlStringConverter : JsonNETHelpers.IHtmlStringConverter
		{
			public override void WriteJson(JsonWriter writer
				, object value
				, JsonSerializer serializer
			)
			{
				var htmlString = value as IHtmlString;
				if(htmlString == null) return;


				//# Om ingen <p>-tagg finns, lägg till dessa. Detta för snygga radbrytningar osv.
				var _innehållet = htmlString.ToString();

				if(StringHelpers.IsNullOrWhiteSpace(_innehållet))
				{
					writer.WriteValue("");
				}
				else
				{
					if(!_innehållet.StartsWithCaseInsensitive("<p"))
						_innehållet = "<p>" + _innehållet + "</p>";

					writer.WriteRawValue(ObjectAsHtmlTable_ValueIsHtmlPrefix + _innehållet);
				}

			}
		}



		/// <summary>
		/// A plain string that begins with the prefix is text, not HTML: it is given encoded, with
		/// the prefix before it.
		/// </summary>
		static string _läsVärdet(JsonReader reader)
		{
			var värdet = (reader.Value ?? "").ToString();
			if(reader.TokenType != JsonToken.Raw && värdet.StartsWith(ObjectAsHtmlTable_ValueIsHtmlPrefix, StringComparison.Ordinal))
				return ObjectAsHtmlTable_ValueIsHtmlPrefix + "<p>" + WebUtility.HtmlEncode(värdet) + "</p>";
			return värdet;
		}

		/// <summary>
		/// Gives "[3]" for 3.
		/// </summary>
		static string _indexeratNamn(int nr)
		{
			return "[" + nr.ToString() + "]";
		}

	}
}
