/*
 * Executes a task given as an XML string and returns the result as an XML string. ExecuteInString
 * parses the input into InputParams with GetInputParams. It then runs ParamsLoop on a joined
 * worker thread, which sends the parameters to the duplex service and polls an XmlIOCallback until
 * the task completes or fails. Finally GetResultString serializes the result back to XML. The
 * worker hands its outcome back through the _errorCode, _taskStatus and _taskResultParams fields,
 * so these are only meaningful after Join returns. Failures come back as upper-case marker
 * strings, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MT.Common.AgentParams;
using MTCommonAgent.XmlWCFIO.Core;
using System.Xml;
using MTStdDataExchange.Entity;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.DataOutput;
using MT.Framework.LogManager;

namespace ScaleWebService
{
    /// <summary>
    /// 字符串执行接口串
    /// </summary>
    public class StringLoop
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

        /// <summary>
        /// 错误代码
        /// </summary>
        private string _errorCode;

        private string _taskID;

        #endregion

        #region 公共方法

        /// <summary>
        /// Returns "INPUT XML ERROR" for unparsable input, input without tasks, a 数据错误 code, a
        /// missing result or an exception. It returns "SERVICE ERROR" for a 服务器出错 code. Otherwise
        /// it returns GetResultString's output, which may itself be "RESULT ERROR".
        /// </summary>
        public string ExecuteInString(string strInput)
        {
            String ret = "Input Xml Error".ToUpper();
            try
            {
                InputParams inputParms = GetInputParams(strInput);
                if (inputParms == null || inputParms.Tasks == null || inputParms.Tasks.Items == null || inputParms.Tasks.Items.Length == 0)
                {
                    return ret;
                }

                // _taskID must be set before the thread starts, because ParamsLoop builds its
                // callback with it and the callback ignores events for any other ID.
                _taskID = inputParms.Tasks.Items[0].TaskID;
                Thread threadHandle = new Thread(ParamsLoop);
                threadHandle.Start(inputParms);
                threadHandle.Join();
                // _errorCode holds an ErrorCodeEnum member name as a string, since the callback
                // stores e.ErrorCode.ToString(). The comparisons therefore use the ToString of
                // each member.
                if (_errorCode == ErrorCodeEnum.数据错误.ToString())
                {
                    return ret;
                }
                if (_errorCode == ErrorCodeEnum.服务器出错.ToString())
                {
                    return "Service Error".ToUpper();
                }
                // Reached, for example, when the task ended in 执行错误 with a code other than the two
                // above, because ErrorTask never sets a result.
                if (_taskResultParams == null)
                {
                    return ret;
                }
                ret = GetResultString(_taskResultParams);

                return ret;
            }
            catch (Exception Ex)
            {
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
                return ret;
            }
        }



        #endregion

        #region 私有方法

        /// <summary>
        /// 内部线程启动线程
        /// </summary>
        private void ParamsLoop(object DataInput)
        {
            InputParams inputParms = DataInput as InputParams;
            XmlIOCallback callback = new XmlIOCallback(_taskID);
            InstanceContext context = new InstanceContext(callback);
            BaseServerClient ServiceChannel = new BaseServerClient(context);

            #region 正常代码

            try
            {
                ServiceChannel.Connect();
                // Uses the first task's ID, which is the same value ExecuteInString stored in
                // _taskID.
                ServiceChannel.ExecuteInStruct(inputParms.Tasks.Items[0].TaskID, inputParms);

                // Unlike FileLoop, there is no early exit here: the loop waits in 50 ms steps
                // until a final status arrives.
                do
                {
                    Thread.Sleep(50);

                } while (callback.TaskStatus != TaskStatusEnum.已完成 && callback.TaskStatus != TaskStatusEnum.执行错误);

                _errorCode = callback.ErrorCode;
                _taskStatus = callback.TaskStatus;
                // CompleteTask sets the status and the result as two separate writes, so polling
                // can see 已完成 before TaskResult is assigned. This inner loop waits for the result
                // to appear.
                if (callback.TaskStatus == TaskStatusEnum.已完成)
                {
                    while (callback.TaskResult == null)
                    {
                        Thread.Sleep(50);
                    }
                }
                Thread.Sleep(50);
                _taskResultParams = callback.TaskResult;
                context.Abort();
                ServiceChannel.Close();
            }
            catch (Exception Ex)
            {
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
                try
                {
                    if (ServiceChannel != null)
                    {
                        ServiceChannel.Close();
                    }
                    if (context != null)
                    {
                        context.Abort();
                    }
                }
                catch (Exception)
                {
				}
                // Any communication failure is reported as a server error, so ExecuteInString
                // returns "SERVICE ERROR".
                _errorCode = ErrorCodeEnum.服务器出错.ToString();
                _taskStatus = TaskStatusEnum.执行错误;
            }

            #endregion
        }

        /// <summary>
        /// 将输入串转成输入外观类
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private InputParams GetInputParams(string strInput)
        {
            // The input is parsed twice: into an XmlDocument for navigating nodes, and by
            // TaskInputFrom for the task entity. Any exception, such as malformed XML or a missing
            // MT_TASK_ALL, MTTASK or MT_SCALE_ALL node, is logged together with the input, and the
            // method returns null.
            try
            {
                MTLogger.WriteLog("GetInputParams", LogLevel.DEBUG);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strInput);
                //generate inputparams class
                InputParams entityInputParams = new InputParams();
                MT_TASK_ALL Tasks = MTCommonDataInput.TaskInputFrom(strInput) as MT_TASK_ALL;
                entityInputParams.Tasks = Tasks;
                
                // Only the first MTTASK element and its first MT_SCALE_ALL child are read.
                XmlNode scaleInfosXmlNode = xmlDoc.SelectSingleNode("MT_TASK_ALL").SelectSingleNode("MTTASK").SelectSingleNode("MT_SCALE_ALL");
                MT_SCALE_ALL Scales = MTCommonDataInput.ScaleInfoInputFrom(scaleInfosXmlNode.OuterXml) as MT_SCALE_ALL;
                entityInputParams.Scales = Scales;
                entityInputParams.Commands = new Dictionary<string, MT_CMD_ALL>();

                entityInputParams.Data = new Dictionary<string, MT_CMD_Data<IMTStdData>>();


                foreach (XmlNode scaleInfoXmlNode in scaleInfosXmlNode.SelectNodes("MTSCALEINFO"))
                {
                    string cmdid = scaleInfoXmlNode.SelectSingleNode("DEVICEID").InnerText;
                    // SingleOrDefault throws if two parsed scales share a DeviceID. A DEVICEID
                    // with no match leaves info null, so the Add below throws. Both cases end in a
                    // null return.
                    var info = Scales.Items.SingleOrDefault(o => o.DeviceID == cmdid);

                    XmlNode commandInfosNode = scaleInfoXmlNode.SelectSingleNode("MT_CMD_ALL");
                    if (commandInfosNode != null)
                    {
                        MT_CMD_ALL CommandInfo = MTCommonDataInput.CommandInputFrom(commandInfosNode.OuterXml) as MT_CMD_ALL;
                        // Commands is keyed by DeviceID, and Dictionary.Add throws on a duplicate
                        // device.
                        entityInputParams.Commands.Add(info.DeviceID, CommandInfo);

                        foreach (XmlNode commandInfoNode in commandInfosNode.SelectNodes("MTCOMMAND"))
                        {
                            cmdid = commandInfoNode.SelectSingleNode("COMMANDID").InnerText;
                            var cmdinfo = CommandInfo.Items.SingleOrDefault(o => o.CommandID == cmdid);
                            // Each command gets a fresh GUID, and its data is stored in Data under
                            // that same GUID. This is how a command is linked to its payload.
                            cmdinfo.MTDataGuid = Guid.NewGuid().ToString();

                            XmlNode dataInfoNode = commandInfoNode.SelectSingleNode("MT_CMD_DATA");
                            if (dataInfoNode != null)
                            {
                                MT_CMD_Data<IMTStdData> DataInfo = new MT_CMD_Data<IMTStdData>();
                                //调用泛型DataInputFrom方法
                                MethodInfo methodInfoDataInputFrom = typeof(MTStdDataInput).GetMethods(BindingFlags.Static | BindingFlags.Public).FirstOrDefault(o => o.Name == "DataInputFrom" && o.IsGenericMethod && o.GetParameters().Count() == 1 && o.GetParameters()[0].ParameterType == typeof(string));
                                // The concrete entity type is found by creating an instance of
                                // "MTStdDataExchange.Entity." + CommandText from that assembly.
                                // For CommandText "Foo", it uses MTStdDataExchange.Entity.Foo. If
                                // the name is unknown, CreateInstance yields null and GetType
                                // throws.
                                Type commandEntityType = Assembly.Load("MTStdDataExchange").CreateInstance("MTStdDataExchange.Entity." + cmdinfo.CommandText).GetType();
                                methodInfoDataInputFrom = methodInfoDataInputFrom.MakeGenericMethod(commandEntityType);
                                // The result is dynamic so that Items can be read from whatever
                                // closed generic type the call returns.
                                dynamic ret = methodInfoDataInputFrom.Invoke(null, new object[] { dataInfoNode.OuterXml  });
                                DataInfo.Items = ret.Items;
                                entityInputParams.Data.Add(cmdinfo.MTDataGuid, DataInfo);
                            }
                        }
                    }
                }

                MTLogger.WriteLog("GetInputParams Succeed", LogLevel.DEBUG);
                return entityInputParams;
            }
            catch (Exception Ex)
            {
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
                MTLogger.WriteLog("Input Xml Error = " + strInput, LogLevel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Builds the output XML. It serializes the tasks, grafts the serialized MT_RESULT_ALL
        /// under MTTASK, then appends an MT_CMD_DATA child to each RESULT that has data. A nonzero
        /// return from a task or result serializer, or any exception, yields "RESULT ERROR".
        /// </summary>
        private string GetResultString(TaskResultParams taskResultParams)
        {
            string strResult = "Result Error".ToUpper();
            #region 正常代码

            MTLogger.WriteLog("GetResultString", LogLevel.DEBUG);
            try
            {
                string strResultTasks = "";
                if (MTCommonDataOutput.TaskOutputTo(taskResultParams.Tasks, ref strResultTasks) != 0)
                {
                    return strResult;
                }
                XmlDocument xmlDocTasks = new XmlDocument();
                xmlDocTasks.LoadXml(strResultTasks);

                string strResultResult = "";
                if (MTCommonDataOutput.ResultOutputTo(taskResultParams.Results, ref strResultResult) != 0)
                {
                    return strResult;
                }
                XmlDocument xmlDocResults = new XmlDocument();
                xmlDocResults.LoadXml(strResultResult);

                // The element is created by xmlDocTasks so that it can be appended there. Copying
                // InnerXml as text moves the result children across, because a node from another
                // XmlDocument cannot be appended directly.
                XmlNode xmlNodeResultResult = xmlDocTasks.CreateElement("MT_RESULT_ALL");
                xmlNodeResultResult.InnerXml = xmlDocResults.SelectSingleNode("MT_RESULT_ALL").InnerXml;
                xmlDocTasks.SelectSingleNode("MT_TASK_ALL").SelectSingleNode("MTTASK").AppendChild(xmlNodeResultResult);

                xmlNodeResultResult = xmlDocTasks.SelectSingleNode("MT_TASK_ALL").SelectSingleNode("MTTASK").SelectSingleNode("MT_RESULT_ALL");
                //把data信息放到resultResult节点下
                foreach (XmlNode xmlNodeMTResult in xmlNodeResultResult.SelectNodes("MTRESULT"))
                {
                    foreach (XmlNode xmlNodeResult in xmlNodeMTResult.SelectNodes("RESULT"))
                    {
                        string CommandID = xmlNodeResult.SelectSingleNode("COMMANDID").InnerText;
                        string CommandText = xmlNodeResult.SelectSingleNode("COMMANDTEXT").InnerText;
                        // Here the Data dictionary is looked up by the RESULT's COMMANDID text,
                        // and only entries with at least one item are written.
                        if (taskResultParams.Data.ContainsKey(CommandID) && taskResultParams.Data[CommandID].Items != null && taskResultParams.Data[CommandID].Items.Length > 0)
                        {
                            // A typed List<T> and MT_CMD_Data<T> are built for the concrete
                            // command type, so that DataOutputTo receives a T[] rather than
                            // IMTStdData[].
                            Type cmdType = Assembly.Load("MTStdDataExchange").CreateInstance("MTStdDataExchange.Entity." + CommandText).GetType();

                            Type listType = typeof(List<>);
                            listType = listType.MakeGenericType(new[] { cmdType });
                            Type dataType = typeof(MT_CMD_Data<>);
                            dataType = dataType.MakeGenericType(new[] { cmdType });
                            dynamic cmdData = Activator.CreateInstance(dataType);
                            dynamic cmdList = Activator.CreateInstance(listType);
                            for (int i = 0; i < taskResultParams.Data[CommandID].Items.Length; i++)
                            {
                                // Each item must already be of cmdType or be convertible by
                                // Convert.ChangeType. Otherwise the exception aborts the whole
                                // method with "RESULT ERROR".
                                dynamic x = Convert.ChangeType(taskResultParams.Data[CommandID].Items[i], cmdType);
                                cmdList.Add(x);
                            }
                            cmdData.Items = cmdList.ToArray();
                            string strResultData = "";
                            // If data serialization returns nonzero, this RESULT simply gets no
                            // MT_CMD_DATA, and the other results are still processed.
                            if (MTStdDataOutput.DataOutputTo(cmdData, ref strResultData) == 0)
                            {
                                XmlDocument xmlDocData = new XmlDocument();
                                xmlDocData.LoadXml(strResultData);
                                XmlNode xmlNodeData = xmlDocTasks.CreateElement("MT_CMD_DATA");
                                xmlNodeData.InnerXml = xmlDocData.SelectSingleNode("MT_CMD_DATA").InnerXml;
                                xmlNodeResult.AppendChild(xmlNodeData);
                            }
                        }
                    }
                }
                MTLogger.WriteLog("GetResultString Succeed", LogLevel.DEBUG);

                // strResult is replaced only after every step has succeeded.
                strResult = xmlDocTasks.OuterXml;
                #endregion
            }
            catch (Exception Ex)
            {
                MTLogger.WriteLog(Ex.Message, Ex, LogLevel.ERROR);
            }
            return strResult;
        }

        #endregion
    }
}
