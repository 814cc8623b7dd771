/*
 * Runs a task described in an input file through a duplex WCF client and blocks the caller until
 * it finishes. ExecuteInFile starts MainLoop on a new thread and joins it. MainLoop reads the
 * first task's ID from the file, registers an XmlIOCallback bound to that ID, asks the service to
 * execute the file, then polls the callback every 50 ms. The outcome reaches the caller only
 * through the _taskStatus field, which the worker thread writes before Join returns.
 */
using System;
using MT.Common.AgentParams;
using MTCommonAgent.XmlWCFIO.Core;
using System.Threading;
using System.ServiceModel;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.Entity;
using MT.Framework.LogManager;
namespace ScaleWebService
{
    /// <summary>
    /// 文件执行接口串
    /// </summary>
    public class FileLoop
    {
        #region 成员变量

        /// <summary>
        /// 任务状态
        /// </summary>
        private TaskStatusEnum _taskStatus;

        /// <summary>
        /// 任务结果参数
        /// </summary>
        private TaskResultParams _taskResultParams;

        private string _taskID;


        #endregion

        #region 公共方法

        /// <summary>
        /// Returns false only when the worker recorded TaskStatusEnum.执行错误. Any other final status
        /// counts as success, including an intermediate status that was seen when Synch is false.
        /// </summary>
        public bool ExecuteInFile(string strInputFile, string strOutputFile, bool Synch)
        {
            Thread threadHandle = new Thread(MainLoop);
            threadHandle.Start(new object[] { strInputFile, strOutputFile, Synch });
            // Join makes the call synchronous, so the read of _taskStatus below sees what MainLoop
            // wrote.
            threadHandle.Join();
            return _taskStatus != TaskStatusEnum.执行错误;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 内部线程启动线程
        /// </summary>
        private void MainLoop(object DataFile)
        {
            object[] para = DataFile as object[];
            string strInputFile = para[0].ToString();
            string strOutputFile = para[1].ToString();
            bool Synch = Convert.ToBoolean(para[2]);

            #region 获取任务ID

            try
            {
                // Only the first task item's ID is used. If the file parses but has no items,
                // _taskID keeps whatever value it already had.
                var TasksIn = MTCommonDataInput.TaskInput(strInputFile);
                if (TasksIn != null && TasksIn.Items.Length>0)
                {
                    _taskID = TasksIn.Items[0].TaskID;
                }
            }
            catch (Exception Ex)
            {
                // A file that cannot be read ends the run before any service connection is made,
                // and ExecuteInFile then returns false.
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
                _taskStatus = TaskStatusEnum.执行错误;
                return;
            }

            #endregion

            XmlIOCallback callback = new XmlIOCallback(_taskID);
            InstanceContext context = new InstanceContext(callback);
            BaseServerClient ServiceChannel = new BaseServerClient(context);

            #region 正常代码

            try
            {
                ServiceChannel.Connect();
                ServiceChannel.ExecuteInFile(_taskID, strInputFile, strOutputFile);

                // When Synch is false, the loop exits on the first status other than 无状态, meaning
                // anything the callback has reported. When Synch is true, only 已完成 or 执行错误 end it.
                do
                {
                    Thread.Sleep(50);
                    if (callback.TaskStatus != TaskStatusEnum.无状态 && !Synch)
                    {
                        break;
                    }

                } while (callback.TaskStatus != TaskStatusEnum.已完成 && callback.TaskStatus != TaskStatusEnum.执行错误);

                _taskStatus = callback.TaskStatus;
                _taskResultParams = callback.TaskResult;

                ServiceChannel.Close();
            }
            catch (Exception Ex)
            {
                // Any failure in connecting, executing or polling lands here. Close is attempted
                // and its own exception is swallowed, then the status is forced to 执行错误 so that
                // ExecuteInFile returns false.
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
                try
                {
                    if (ServiceChannel != null)
                    {
                        ServiceChannel.Close();
                    }
                }
                catch (Exception)
                {
                }
                _taskStatus = TaskStatusEnum.执行错误;
            }

            #endregion
        }


        #endregion
    }
}
