namespace ZenviNo
{
    /// <summary>
    /// 输入输出的数据类型
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// HALCON 图像
        /// </summary>
        HImage,
        /// <summary>
        /// 图像文件路径列表
        /// </summary>
        ImageFiles,
    }
}
