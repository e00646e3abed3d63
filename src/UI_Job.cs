using System.Drawing;
using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>
    /// 主窗口：每个流程一页
    /// </summary>
    public class UI_Job : Form
    {
        public static UI_Job M_instance;
        public TabControl tbc_jobs = new TabControl { Dock = DockStyle.Fill };

        public UI_Job()
        {
            M_instance = this;
            Text = "ZenviNo";
            ClientSize = new Size(400, 300);
            Controls.Add(tbc_jobs);
        }
    }
}
