// Stand-in for the maker's MTStdDataExchange library: the one reader and writer behind DataInput and DataOutput.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MTStdDataExchange
{
    internal static class XmlEntitySerializer
    {
        /// <summary>
        /// 将XML串读成实体
        /// </summary>
        public static T Read<T>(string strXml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(strXml));
        }

        /// <summary>
        /// 将实体写成UTF-8声明的XML串，成功返回0
        /// </summary>
        public static int Write<T>(T entity, ref string strXml)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
                new XmlSerializer(typeof(T)).Serialize(writer, entity, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
                writer.Flush();
                strXml = Encoding.UTF8.GetString(stream.ToArray());
                return 0;
            }
            catch (InvalidOperationException)
            {
                return 1;
            }
        }
    }
}
