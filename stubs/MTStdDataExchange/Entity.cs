// Stand-in for the maker's MTStdDataExchange library (MTStdDataExchange.Entity): the task XML entities.
using System.Xml.Serialization;

namespace MTStdDataExchange.Entity
{
    /// <summary>
    /// 标准数据标记接口
    /// </summary>
    public interface IMTStdData
    {
    }

    /// <summary>
    /// 任务集合
    /// </summary>
    public class MT_TASK_ALL
    {
        [XmlElement("MTTASK")]
        public MTTASK[] Items { get; set; }
    }

    public class MTTASK
    {
        [XmlElement("TASKID")]
        public string TaskID { get; set; }
    }

    /// <summary>
    /// 秤信息集合
    /// </summary>
    public class MT_SCALE_ALL
    {
        [XmlElement("MTSCALEINFO")]
        public MTSCALEINFO[] Items { get; set; }
    }

    public class MTSCALEINFO
    {
        [XmlElement("DEVICEID")]
        public string DeviceID { get; set; }
    }

    /// <summary>
    /// 命令集合
    /// </summary>
    public class MT_CMD_ALL
    {
        [XmlElement("MTCOMMAND")]
        public MTCOMMAND[] Items { get; set; }
    }

    public class MTCOMMAND
    {
        [XmlElement("COMMANDID")]
        public string CommandID { get; set; }

        [XmlElement("COMMANDTEXT")]
        public string CommandText { get; set; }

        /// <summary>
        /// 命令数据的键，XML中没有
        /// </summary>
        [XmlIgnore]
        public string MTDataGuid { get; set; }
    }

    /// <summary>
    /// 命令数据
    /// </summary>
    [XmlRoot("MT_CMD_DATA")]
    public class MT_CMD_Data<T>
    {
        [XmlElement("MTDATA")]
        public T[] Items { get; set; }
    }

    /// <summary>
    /// 结果集合
    /// </summary>
    public class MT_RESULT_ALL
    {
        [XmlElement("MTRESULT")]
        public MTRESULT[] Items { get; set; }
    }

    public class MTRESULT
    {
        [XmlElement("DEVICEID")]
        public string DeviceID { get; set; }

        [XmlElement("RESULT")]
        public RESULT[] Items { get; set; }
    }

    public class RESULT
    {
        [XmlElement("COMMANDID")]
        public string CommandID { get; set; }

        [XmlElement("COMMANDTEXT")]
        public string CommandText { get; set; }
    }

    /// <summary>
    /// PLU数据
    /// </summary>
    public class PLU : IMTStdData
    {
        public int PLUNO { get; set; }

        public string NAME { get; set; }

        public decimal PRICE { get; set; }
    }
}
