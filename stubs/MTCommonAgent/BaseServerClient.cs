// Stand-in for the maker's MTCommonAgent.XmlWCFIO.Core.BaseServerClient: the WCF duplex client of the
// MT Common Agent and the agent behind it. No server is reached: the task runs in this process, one
// RESULT per command, and is reported through the callback that the InstanceContext holds.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using MT.Common.AgentParams;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.DataOutput;
using MTStdDataExchange.Entity;

namespace MTCommonAgent.XmlWCFIO.Core
{
    /// <summary>
    /// 代理客户端
    /// </summary>
    public class BaseServerClient
    {
        #region 构造函数

        public BaseServerClient(InstanceContext context)
        {
            _context = context;
        }

        #endregion

        #region 成员变量

        private InstanceContext _context;

        private IXmlWCFIOCallback _callback;

        #endregion

        #region 公共方法

        public void Connect()
        {
            _context.Open();
            _callback = (IXmlWCFIOCallback)_context.GetServiceInstance(null);
        }

        public void ExecuteInStruct(string taskID, InputParams inputParams)
        {
            RunTask(taskID, inputParams, null);
        }

        /// <summary>
        /// 从输入文件读取秤和命令，结果写入输出文件
        /// </summary>
        public void ExecuteInFile(string taskID, string inputFile, string outputFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(inputFile);
            XmlNode scaleInfosXmlNode = xmlDoc.SelectSingleNode("MT_TASK_ALL/MTTASK/MT_SCALE_ALL");
            InputParams inputParams = new InputParams();
            inputParams.Tasks = MTCommonDataInput.TaskInputFrom(xmlDoc.OuterXml);
            inputParams.Scales = MTCommonDataInput.ScaleInfoInputFrom(scaleInfosXmlNode.OuterXml);
            inputParams.Commands = new Dictionary<string, MT_CMD_ALL>();
            inputParams.Data = new Dictionary<string, MT_CMD_Data<IMTStdData>>();
            foreach (XmlNode scaleInfoXmlNode in scaleInfosXmlNode.SelectNodes("MTSCALEINFO"))
            {
                XmlNode commandInfosNode = scaleInfoXmlNode.SelectSingleNode("MT_CMD_ALL");
                if (commandInfosNode != null)
                {
                    inputParams.Commands.Add(scaleInfoXmlNode.SelectSingleNode("DEVICEID").InnerText, MTCommonDataInput.CommandInputFrom(commandInfosNode.OuterXml));
                }
            }
            RunTask(taskID, inputParams, outputFile);
        }

        public void Close()
        {
            _context.Close();
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 执行任务：每个命令一个RESULT，命令带的数据按COMMANDID返回；没有命令时报数据错误
        /// </summary>
        private void RunTask(string taskID, InputParams inputParams, string outputFile)
        {
            _callback.TaskWaiting(new CommonAgentIOParams { TaskID = taskID, TaskStatus = TaskStatusEnum.等待中 });
            _callback.StartTask(new CommonAgentTaskParams { TaskID = taskID, TaskStatus = TaskStatusEnum.执行中 });

            TaskResultParams taskResult = new TaskResultParams { Tasks = inputParams.Tasks, Data = new Dictionary<string, MT_CMD_Data<IMTStdData>>() };
            List<MTRESULT> results = new List<MTRESULT>();
            foreach (MTSCALEINFO scaleInfo in inputParams.Scales.Items ?? new MTSCALEINFO[0])
            {
                MTCOMMAND[] commands = inputParams.Commands.TryGetValue(scaleInfo.DeviceID, out MT_CMD_ALL commandInfo) && commandInfo.Items != null ? commandInfo.Items : new MTCOMMAND[0];
                results.Add(new MTRESULT { DeviceID = scaleInfo.DeviceID, Items = commands.Select(o => new RESULT { CommandID = o.CommandID, CommandText = o.CommandText }).ToArray() });
                foreach (MTCOMMAND command in commands.Where(o => o.MTDataGuid != null && inputParams.Data.ContainsKey(o.MTDataGuid)))
                {
                    taskResult.Data[command.CommandID] = inputParams.Data[command.MTDataGuid];
                }
            }

            int total = results.Sum(o => o.Items.Length);
            if (total == 0)
            {
                _callback.ErrorTask(new CommonAgentTaskParams { TaskID = taskID, TaskStatus = TaskStatusEnum.执行错误, ErrorCode = ErrorCodeEnum.数据错误 });
                return;
            }
            _callback.ExecutingTask(new CommonAgentTaskParams { TaskID = taskID, TaskStatus = TaskStatusEnum.执行中, Succeed = total, Failed = 0, Total = total });

            taskResult.Results = new MT_RESULT_ALL { Items = results.ToArray() };
            string strResult = "";
            if (outputFile != null && MTCommonDataOutput.ResultOutputTo(taskResult.Results, ref strResult) == 0)
            {
                File.WriteAllText(outputFile, strResult);
            }
            _callback.CompleteTask(new CommonAgentTaskParams { TaskID = taskID, TaskStatus = TaskStatusEnum.已完成, TaskResult = taskResult });
        }

        #endregion
    }
}
