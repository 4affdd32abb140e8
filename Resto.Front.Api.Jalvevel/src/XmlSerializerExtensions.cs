/*
 * Converts class instances to XML strings and back with XmlSerializer. The serializer is created
 * on every call for the type argument TDto.
 */
using System.IO;
using System.Xml.Serialization;

namespace Resto.Front.Api.Jalvevel
{
    internal static class XmlSerializerExtensions
    {
        /// <summary>
        /// TDto is inferred from the static type at the call site, so that type, not the runtime
        /// type, decides the root element.
        /// </summary>
        public static string Serialize<TDto>(this TDto obj) where TDto : class
        {
            var xmlSerializer = new XmlSerializer(typeof(TDto));
            
            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, obj);
                // The text comes from a StringWriter, so the XML declaration states UTF-16.
                return textWriter.ToString();
            }
        }
        
        public static TDto Deserialize<TDto>(this string xml) where TDto : class
        {
            var xmlSerializer = new XmlSerializer(typeof(TDto));
            
            using (var textReader = new StringReader(xml))
            {
                // Deserialize returns object, so the cast is needed. Input that does not match
                // TDto's XML shape makes XmlSerializer throw InvalidOperationException.
                return (TDto)xmlSerializer.Deserialize(textReader);
            }
        }

    }
}
