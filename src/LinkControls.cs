using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>
    /// 输入链接控件
    /// </summary>
    public class LinkControls : UserControl
    {
        /// <summary>
        /// 链接的数据类型
        /// </summary>
        public DataType DataType { get; set; }
    }
}
