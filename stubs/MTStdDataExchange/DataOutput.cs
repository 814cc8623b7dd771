// Stand-in for the maker's MTStdDataExchange library (MTStdDataExchange.DataOutput): writes the task and result XML.
using MTStdDataExchange.Entity;

namespace MTStdDataExchange.DataOutput
{
    /// <summary>
    /// 通用数据输出，成功返回0
    /// </summary>
    public static class MTCommonDataOutput
    {
        public static int TaskOutputTo(MT_TASK_ALL tasks, ref string strXml)
        {
            return XmlEntitySerializer.Write(tasks, ref strXml);
        }

        public static int ResultOutputTo(MT_RESULT_ALL results, ref string strXml)
        {
            return XmlEntitySerializer.Write(results, ref strXml);
        }
    }

    /// <summary>
    /// 标准命令数据输出，成功返回0
    /// </summary>
    public static class MTStdDataOutput
    {
        public static int DataOutputTo<T>(MT_CMD_Data<T> data, ref string strXml)
        {
            return XmlEntitySerializer.Write(data, ref strXml);
        }
    }
}
