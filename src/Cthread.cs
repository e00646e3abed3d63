using System.Collections.Generic;

namespace ZenviNo
{
    /// <summary>
    /// 流程：按名称登记，保存工具发布的输出
    /// </summary>
    public class Cthread
    {
        private static Dictionary<string, Cthread> jobs = new Dictionary<string, Cthread>();
        private Dictionary<string, object> outPutParams = new Dictionary<string, object>();

        /// <summary>
        /// 流程名称
        /// </summary>
        public string jobName;

        public Cthread(string jobName)
        {
            this.jobName = jobName;
            jobs[jobName] = this;
        }

        /// <summary>
        /// 按名称查找流程
        /// </summary>
        public static Cthread FindJobByName(string name)
        {
            Cthread job;
            jobs.TryGetValue(name, out job);
            return job;
        }

        /// <summary>
        /// 把工具加入本流程
        /// </summary>
        public void AddTool(ToolBase tool)
        {
            tool.jobName = jobName;
        }

        /// <summary>
        /// 发布输出
        /// </summary>
        public void AddOutPutParam(string name, string type, object value)
        {
            outPutParams[name + "," + type] = value;
        }

        /// <summary>
        /// 按名称和类型获取输出
        /// </summary>
        public object GetOutPutParamByName(string name, DataType type)
        {
            object value;
            outPutParams.TryGetValue(name + "," + type, out value);
            return value;
        }
    }
}
