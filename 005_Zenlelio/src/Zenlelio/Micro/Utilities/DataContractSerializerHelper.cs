/*
 * Saves one object of type T to a file as XML with DataContractSerializer, and loads it back. The
 * helper holds no state, and each call opens its own stream and serializer.
 */
namespace Zenlelio.Micro.Utilities
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    public class DataContractSerializerHelper<T>
    {
        public void WriteObject(T obj, string path)
        {
            // FileMode.Create creates the file or truncates an existing one.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(stream))
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(T));
                    ser.WriteObject(writer, obj);
                }
            }
        }

        public T ReadObject(string path, int maxQuotaLength)
        {
            T obj = default(T);            
            // Open requires the file to exist. A missing path throws rather than returning
            // default(T).
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                // Only MaxArrayLength is raised; all other quotas keep their defaults. Reading
                // fails when an array in the file is longer than maxQuotaLength.
                quotas.MaxArrayLength = maxQuotaLength;

                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, quotas))
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(T));
                                        
                    // The cast throws if the stored root object is not a T.
                    obj = (T)ser.ReadObject(reader);
                }
            }

            return obj;
        }
    }
}
