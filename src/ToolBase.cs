using System;

namespace ZenviNo
{
    /// <summary>
    /// 工具基类
    /// </summary>
    [Serializable]
    public abstract class ToolBase
    {
        /// <summary>
        /// 工具所在流程的名称
        /// </summary>
        internal string jobName;

        /// <summary>
        /// 运行工具
        /// </summary>
        public abstract bool ExeModule();

        /// <summary>
        /// 获取工具所在的流程
        /// </summary>
        public Cthread GetJob()
        {
            return Cthread.FindJobByName(jobName);
        }

        /// <summary>
        /// 在工具所在的流程中发布输出
        /// </summary>
        public void AddOutPutParam(string name, string type, object value)
        {
            GetJob().AddOutPutParam(name, type, value);
        }
    }
}
