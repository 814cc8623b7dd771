/*
 * Receives duplex service notifications for a single task and exposes the last reported status,
 * result and error code, which FileLoop and StringLoop poll. Every handler ignores events whose
 * TaskID differs from the one given at construction. Once the status is 已完成 or 执行错误, the start,
 * executing and waiting handlers no longer change it, so a late progress event cannot hide a final
 * state. CompleteTask and ErrorTask always overwrite the status for a matching ID.
 */
using MT.Common.AgentParams;
using MTCommonAgent.XmlWCFIO.Core;

namespace ScaleWebService
{
    /// <summary>
    /// 回调实现类
    /// </summary>
    public class XmlIOCallback : IXmlWCFIOCallback
    {
        #region 构造函数

        /// <summary>
        /// The status starts at 无状态, which FileLoop treats as "nothing reported yet". ErrorCode
        /// starts empty, so it matches no ErrorCodeEnum name.
        /// </summary>
        public XmlIOCallback(string taskID) 
        {
            _taskID = taskID;
            TaskStatus = TaskStatusEnum.无状态;
            ErrorCode = "";
        }

        #endregion

        #region 公共属性

        /// <summary>
        /// 任务状态
        /// </summary>
        public TaskStatusEnum TaskStatus { get; private set; }


        /// <summary>
        /// 任务完成后返回的结果
        /// </summary>
        public TaskResultParams TaskResult { get; private set; }

        /// <summary>
        /// 任务出错返回的错误代码（引用自：MT.Common.AgentParams.ErrorCodeEnum）
        /// </summary>
        public string ErrorCode { get; private set; }

        #endregion

        #region 成员变量

        private string _taskID;

        #endregion

        /// <summary>
        /// The status is assigned before the result, so a poller may see 已完成 while TaskResult is
        /// still null. StringLoop waits for the result separately for this reason.
        /// </summary>
        public void CompleteTask(CommonAgentTaskParams e)
        {
            if (e.TaskID != _taskID)
            {
                return;
            }
            TaskStatus = e.TaskStatus;
            TaskResult = e.TaskResult;
            MT.Framework.LogManager.MTLogger.WriteLog(e.TaskID + " Complete", MT.Framework.LogManager.LogLevel.INFORMATION);
            return;
        }

        /// <summary>
        /// Stores the enum member's name, which StringLoop compares with ErrorCodeEnum values via
        /// ToString. TaskResult is not touched here.
        /// </summary>
        public void ErrorTask(CommonAgentTaskParams e)
        {
            if (e.TaskID != _taskID)
            {
                return;
            }

            TaskStatus = e.TaskStatus;
            ErrorCode = e.ErrorCode.ToString();
            MT.Framework.LogManager.MTLogger.WriteLog(e.TaskID + " Error =" + ErrorCode, MT.Framework.LogManager.LogLevel.ERROR);
            return;
        }


        public void ExecutingTask(CommonAgentTaskParams e)
        {
            if (e.TaskID != _taskID)
            {
                return;
            }
            // A final status is kept, so a progress event arriving after completion or failure is
            // dropped.
            if (TaskStatus == TaskStatusEnum.已完成 || TaskStatus == TaskStatusEnum.执行错误)
            {
                return;
            }

            TaskStatus = e.TaskStatus;
            MT.Framework.LogManager.MTLogger.WriteLog("Task " + e.TaskID + " Executing，Succeed = " + e.Succeed.ToString() + " Failed = " + e.Failed.ToString() + " Total = " + e.Total.ToString(), MT.Framework.LogManager.LogLevel.DEBUG);
        }


        public void StartTask(CommonAgentTaskParams e)
        {
            if (e.TaskID != _taskID)
            {
                return;
            }
            if (TaskStatus == TaskStatusEnum.已完成 || TaskStatus == TaskStatusEnum.执行错误)
            {
                return;
            }
            TaskStatus = e.TaskStatus;
            MT.Framework.LogManager.MTLogger.WriteLog("Task " + e.TaskID + " Start", MT.Framework.LogManager.LogLevel.INFORMATION);
        }


        public void TaskWaiting(CommonAgentIOParams e)
        {
            if (e.TaskID != _taskID)
            {
                return;
            }
            if (TaskStatus == TaskStatusEnum.已完成 || TaskStatus == TaskStatusEnum.执行错误)
            {
                return;
            }
            TaskStatus = e.TaskStatus;
            MT.Framework.LogManager.MTLogger.WriteLog("Task " + e.TaskID + " Waiting", MT.Framework.LogManager.LogLevel.INFORMATION);
        }
    }
}
