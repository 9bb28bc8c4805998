using JetBrains.Annotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brarebex.EvdaDor.Serialization
{
	/// <summary>
	/// The JSON settings the roles share, and JSON conversion with them.
	/// </summary>
	public static class JsonSerialize
	{
		/// <summary>
		/// Sets the shared options on <paramref name="settings"/> and returns it.
		/// </summary>
		/// <param name="settings">The settings to change.</param>
		/// <param name="enumsAsStrings">Whether enumeration values are written by name.</param>
		/// <param name="indented">Whether the JSON text is indented.</param>
		public static JsonSerializerSettings ConfigureSerialization([NotNull] JsonSerializerSettings settings, bool enumsAsStrings, bool indented)
		{
			if (enumsAsStrings)
			{
				settings.Converters.Add(new StringEnumConverter());
			}

			settings.Formatting = indented ? Formatting.Indented : Formatting.None;

			return settings;
		}

		/// <summary>
		/// Converts the value to JSON text with the shared options.
		/// </summary>
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, ConfigureSerialization(new JsonSerializerSettings(), false, false));
		}

		/// <summary>
		/// Reads a value from JSON text with the shared options.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, ConfigureSerialization(new JsonSerializerSettings(), false, false));
		}
	}
}
