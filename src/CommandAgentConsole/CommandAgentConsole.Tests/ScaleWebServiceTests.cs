/*
 * Exercises StringLoop, FileLoop and XmlIOCallback with xUnit by feeding them task XML, either as
 * a string or through temporary files, and checking the XML, text or flag that comes back. TaskXml
 * wraps scale XML in a single task T1, and TwoScales supplies the scales, so the tests can assert
 * exact counts of results, commands and data records. The failure cases check that bad input gives
 * the "INPUT XML ERROR" text or a false return instead of an exception. The callback test checks
 * which status survives a run of task events.
 */
using System.IO;
using System.Xml;
using MT.Common.AgentParams;
using ScaleWebService;
using Xunit;

namespace CommandAgentConsole.Tests
{
    public class ScaleWebServiceTests
    {
        /// <summary>
        /// Device 1 holds C1, which carries one MTDATA record (PLUNO 7, NAME Apple, PRICE 3.50),
        /// and C2, which has no data. Device 2 holds C3. The tests below count two scales, three
        /// commands and one record from this input.
        /// </summary>
        private const string TwoScales =
            "<MTSCALEINFO><DEVICEID>1</DEVICEID><MT_CMD_ALL>" +
            "<MTCOMMAND><COMMANDID>C1</COMMANDID><COMMANDTEXT>PLU</COMMANDTEXT><MT_CMD_DATA><MTDATA><PLUNO>7</PLUNO><NAME>Apple</NAME><PRICE>3.50</PRICE></MTDATA></MT_CMD_DATA></MTCOMMAND>" +
            "<MTCOMMAND><COMMANDID>C2</COMMANDID><COMMANDTEXT>PLU</COMMANDTEXT></MTCOMMAND>" +
            "</MT_CMD_ALL></MTSCALEINFO>" +
            "<MTSCALEINFO><DEVICEID>2</DEVICEID><MT_CMD_ALL><MTCOMMAND><COMMANDID>C3</COMMANDID><COMMANDTEXT>PLU</COMMANDTEXT></MTCOMMAND></MT_CMD_ALL></MTSCALEINFO>";

        /// <summary>
        /// Places the given MTSCALEINFO elements inside MT_SCALE_ALL of a task whose TASKID is T1.
        /// </summary>
        private static string TaskXml(string scales)
        {
            return "<MT_TASK_ALL><MTTASK><TASKID>T1</TASKID><MT_SCALE_ALL>" + scales + "</MT_SCALE_ALL></MTTASK></MT_TASK_ALL>";
        }

        [Fact]
        public void ExecuteInString_ReturnsOneResultPerCommandWithItsRecords()
        {
            XmlDocument result = new XmlDocument();
            result.LoadXml(new StringLoop().ExecuteInString(TaskXml(TwoScales)));

            Assert.Equal("T1", result.SelectSingleNode("MT_TASK_ALL/MTTASK/TASKID").InnerText);
            // Expects one MTRESULT per scale (2) and one RESULT per command (3).
            Assert.Equal(2, result.SelectNodes("//MTRESULT").Count);
            Assert.Equal(3, result.SelectNodes("//RESULT").Count);
            // The search covers the whole result, and only C1 carries data, so exactly one record
            // must appear.
            XmlNodeList records = result.SelectNodes("//MTDATA");
            Assert.Single(records);
            // Climbing two levels from the record must reach the element whose COMMANDID names the
            // command that carried it, here C1.
            Assert.Equal("C1", records[0].SelectSingleNode("../../COMMANDID").InnerText);
            Assert.Equal("Apple", records[0].SelectSingleNode("NAME").InnerText);
        }

        [Theory]
        [InlineData("")]
        [InlineData("<MTSCALEINFO><DEVICEID>1</DEVICEID></MTSCALEINFO>")]
        [InlineData("<MTSCALEINFO><DEVICEID>1</DEVICEID><MT_CMD_ALL><MTCOMMAND><COMMANDID>C1</COMMANDID><COMMANDTEXT>NOENTITY</COMMANDTEXT><MT_CMD_DATA><MTDATA/></MT_CMD_DATA></MTCOMMAND></MT_CMD_ALL></MTSCALEINFO>")]
        public void ExecuteInString_BadTask_ReturnsInputXmlError(string scales)
        {
            // The empty case passes "" itself rather than wrapping it, so the input is an empty
            // string, not a task with an empty MT_SCALE_ALL. The other two cases are a scale
            // without MT_CMD_ALL and a command whose COMMANDTEXT is NOENTITY with an empty record.
            Assert.Equal("INPUT XML ERROR", new StringLoop().ExecuteInString(scales == "" ? "" : TaskXml(scales)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExecuteInFile_WritesOneResultPerCommand(bool synch)
        {
            string inputFile = Path.GetTempFileName();
            string outputFile = Path.GetTempFileName();
            File.WriteAllText(inputFile, TaskXml(TwoScales));

            // Both synch values must return true. Path.GetTempFileName creates an empty output
            // file beforehand, so the call has to write a complete MT_RESULT_ALL document into it
            // for Load to succeed.
            Assert.True(new FileLoop().ExecuteInFile(inputFile, outputFile, synch));
            XmlDocument result = new XmlDocument();
            result.Load(outputFile);
            Assert.Equal(3, result.SelectNodes("MT_RESULT_ALL/MTRESULT/RESULT").Count);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<MT_TASK_ALL><MTTASK><TASKID>T1</TASKID></MTTASK></MT_TASK_ALL>")]
        public void ExecuteInFile_FailedTask_ReturnsFalse(string task)
        {
            // The null case names a file in the temp folder that the test never creates. The other
            // case is a task without MT_SCALE_ALL. Both must make ExecuteInFile return false; a
            // thrown exception would fail the test.
            string inputFile = Path.Combine(Path.GetTempPath(), "no-such-task.xml");
            if (task != null)
            {
                inputFile = Path.GetTempFileName();
                File.WriteAllText(inputFile, task);
            }
            Assert.False(new FileLoop().ExecuteInFile(inputFile, Path.GetTempFileName(), true));
        }

        [Theory]
        [InlineData(TaskStatusEnum.已完成)]
        [InlineData(TaskStatusEnum.执行错误)]
        public void XmlIOCallback_IgnoresOtherTasksAndKeepsFinalStatus(TaskStatusEnum finalStatus)
        {
            XmlIOCallback callback = new XmlIOCallback("T1");
            CommonAgentTaskParams final = new CommonAgentTaskParams { TaskID = "T1", TaskStatus = finalStatus };

            callback.StartTask(new CommonAgentTaskParams { TaskID = "T2", TaskStatus = TaskStatusEnum.执行中 });
            // The callback follows T1 only, so a StartTask for T2 must leave its status at 无状态.
            Assert.Equal(TaskStatusEnum.无状态, callback.TaskStatus);

            if (finalStatus == TaskStatusEnum.已完成)
            {
                callback.CompleteTask(final);
            }
            else
            {
                callback.ErrorTask(final);
            }
            // Once 已完成 or 执行错误 has been reported for T1, these later start, executing and waiting
            // events must not overwrite it.
            callback.StartTask(new CommonAgentTaskParams { TaskID = "T1", TaskStatus = TaskStatusEnum.执行中 });
            callback.ExecutingTask(new CommonAgentTaskParams { TaskID = "T1", TaskStatus = TaskStatusEnum.执行中 });
            callback.TaskWaiting(new CommonAgentIOParams { TaskID = "T1", TaskStatus = TaskStatusEnum.等待中 });
            Assert.Equal(finalStatus, callback.TaskStatus);
        }
    }
}
