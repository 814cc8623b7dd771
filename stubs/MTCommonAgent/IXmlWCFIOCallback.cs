// Stand-in for the maker's MTCommonAgent.XmlWCFIO.Core: the agent's duplex callback contract.
using MT.Common.AgentParams;

namespace MTCommonAgent.XmlWCFIO.Core
{
    /// <summary>
    /// 代理回调接口
    /// </summary>
    public interface IXmlWCFIOCallback
    {
        void TaskWaiting(CommonAgentIOParams e);

        void StartTask(CommonAgentTaskParams e);

        void ExecutingTask(CommonAgentTaskParams e);

        void CompleteTask(CommonAgentTaskParams e);

        void ErrorTask(CommonAgentTaskParams e);
    }
}
