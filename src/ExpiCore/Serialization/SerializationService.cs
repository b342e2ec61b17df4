using System.IO;
using System.Xml.Serialization;

namespace ExpiCore.Serialization
{
    public sealed class SerializationService
    {
        public static SerializationService Instance { get; } = new SerializationService();

        /// <summary>
        /// Writes the object as XML to the file, replacing it.
        /// </summary>
        public void Serialize<T>(string path, T obj)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }
    }
}
