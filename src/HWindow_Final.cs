using System.Windows.Forms;
using HalconDotNet;

namespace ZenviNo
{
    /// <summary>
    /// 图像显示控件
    /// </summary>
    public class HWindow_Final : UserControl
    {
        public HWindowControl hWindowControl1 = new HWindowControl { Dock = DockStyle.Fill };

        public HWindow_Final()
        {
            Controls.Add(hWindowControl1);
        }

        /// <summary>
        /// 显示图像
        /// </summary>
        public void HobjectToHimage(HObject hobject)
        {
            hWindowControl1.HalconWindow.DispObj(hobject);
        }
    }
}
