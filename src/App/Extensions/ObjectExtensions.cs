using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Plugin.App.Extensions
{
    /// <summary>
    /// Расширения <see cref="object"/>.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Сериализация объекта в Json.
        /// </summary>
        /// <param name="source">Объект для сериализации.</param>
        /// <param name="formatting">Флаг форматирования.</param>
        /// <returns>Объект, сериализованный в Json.</returns>
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            // Cyclic references are skipped instead of throwing, and null members are still
            // written out as explicit nulls.
            var settings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            // A null source gives an empty string, not the JSON literal null.
            return source != null
                ? JsonConvert.SerializeObject(source, settings)
                : string.Empty;
        }

        /// <summary>
        /// Сериализация объекта в XML.
        /// </summary>
        /// <param name="source">Объект для сериализации.</param>
        /// <typeparam name="T">The source type.</typeparam>
        /// <returns>Объект, сериализованный в XML.</returns>
        public static string ToXml<T>(this T source)
            where T : class
        {
            // The serializer is built for the static type T, not the runtime type, so a derived
            // instance passed as T must be known to the serializer for T.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, source);
                return stringWriter.ToString();
            }
        }
    }
}
