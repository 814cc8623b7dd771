// Stand-in for the maker's MT.Common.AgentParams: the MT Common Agent's task parameters.
using System.Collections.Generic;
using MTStdDataExchange.Entity;

namespace MT.Common.AgentParams
{
    /// <summary>
    /// 任务状态
    /// </summary>
    public enum TaskStatusEnum
    {
        无状态,
        等待中,
        执行中,
        已完成,
        执行错误
    }

    /// <summary>
    /// 错误代码
    /// </summary>
    public enum ErrorCodeEnum
    {
        数据错误,
        服务器出错
    }

    /// <summary>
    /// 任务输入参数
    /// </summary>
    public class InputParams
    {
        public MT_TASK_ALL Tasks { get; set; }

        public MT_SCALE_ALL Scales { get; set; }

        /// <summary>
        /// 各秤的命令，键为DEVICEID
        /// </summary>
        public Dictionary<string, MT_CMD_ALL> Commands { get; set; }

        /// <summary>
        /// 各命令的数据，键为MTDataGuid
        /// </summary>
        public Dictionary<string, MT_CMD_Data<IMTStdData>> Data { get; set; }
    }

    /// <summary>
    /// 任务结果参数
    /// </summary>
    public class TaskResultParams
    {
        public MT_TASK_ALL Tasks { get; set; }

        public MT_RESULT_ALL Results { get; set; }

        /// <summary>
        /// 各命令的数据，键为COMMANDID
        /// </summary>
        public Dictionary<string, MT_CMD_Data<IMTStdData>> Data { get; set; }
    }

    /// <summary>
    /// 任务IO回调参数
    /// </summary>
    public class CommonAgentIOParams
    {
        public string TaskID { get; set; }

        public TaskStatusEnum TaskStatus { get; set; }
    }

    /// <summary>
    /// 任务回调参数
    /// </summary>
    public class CommonAgentTaskParams : CommonAgentIOParams
    {
        public TaskResultParams TaskResult { get; set; }

        public ErrorCodeEnum ErrorCode { get; set; }

        public int Succeed { get; set; }

        public int Failed { get; set; }

        public int Total { get; set; }
    }
}
