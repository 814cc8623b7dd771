// Stand-in for the maker's MTStdDataExchange library (MTStdDataExchange.DataInput): reads the task XML.
using System.IO;
using MTStdDataExchange.Entity;

namespace MTStdDataExchange.DataInput
{
    /// <summary>
    /// 通用数据输入
    /// </summary>
    public static class MTCommonDataInput
    {
        public static MT_TASK_ALL TaskInput(string strFile)
        {
            return TaskInputFrom(File.ReadAllText(strFile));
        }

        public static MT_TASK_ALL TaskInputFrom(string strXml)
        {
            return XmlEntitySerializer.Read<MT_TASK_ALL>(strXml);
        }

        public static MT_SCALE_ALL ScaleInfoInputFrom(string strXml)
        {
            return XmlEntitySerializer.Read<MT_SCALE_ALL>(strXml);
        }

        public static MT_CMD_ALL CommandInputFrom(string strXml)
        {
            return XmlEntitySerializer.Read<MT_CMD_ALL>(strXml);
        }
    }

    /// <summary>
    /// 标准命令数据输入
    /// </summary>
    public static class MTStdDataInput
    {
        public static MT_CMD_Data<T> DataInputFrom<T>(string strXml)
        {
            return XmlEntitySerializer.Read<MT_CMD_Data<T>>(strXml);
        }
    }
}
