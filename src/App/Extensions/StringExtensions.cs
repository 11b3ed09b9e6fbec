using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Plugin.App.Extensions
{
    /// <summary>
    ///     Расширения <see cref="string" />.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        ///     Десериализация объекта из Json.
        /// </summary>
        /// <param name="source">
        ///     Json строка в формате.
        /// </param>
        /// <typeparam name="T">
        ///     Тип объекта.
        /// </typeparam>
        /// <returns>
        ///     Десериализованный объект.
        /// </returns>
        public static T FromJson<T>(this string source)
            where T : class
        {
            // The JSON text null yields null, and malformed JSON throws.
            return JsonConvert.DeserializeObject<T>(source);
        }

        /// <summary>
        ///     Десериализация объекта из XML.
        /// </summary>
        /// <typeparam name="T">Тип получаемого объекта.</typeparam>
        /// <param name="value">XML строка для десериализации.</param>
        /// <returns>Десериализованный объект.</returns>
        public static T FromXml<T>(this string value)
        {
            using (TextReader stringReader = new StringReader(value))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                // A null resolver keeps the reader from loading external resources, such as DTDs
                // or entities, that the document refers to.
                var settings = new XmlReaderSettings
                {
                    XmlResolver = null
                };
                var xmlReader = XmlReader.Create(stringReader, settings);
                // A document whose root does not match T fails inside Deserialize with
                // InvalidOperationException.
                return (T) xmlSerializer.Deserialize(xmlReader);
            }
        }
    }
}
