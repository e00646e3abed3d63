using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>
    /// 图像拼接工具窗口
    /// </summary>
    public class UI_Matchimage : Form
    {
        public static UI_Matchimage Instance;

        /// <summary>
        /// 本窗口所属的图像拼接工具
        /// </summary>
        public MatchImage matchImage;

        public LinkControls linkControls1 = new LinkControls { DataType = DataType.ImageFiles };
        public HWindow_Final hWindow_Final1 = new HWindow_Final { Location = new Point(10, 10), Size = new Size(480, 400) };
        public CNumericUpDown cNumericUpDown1 = new CNumericUpDown();
        public CNumericUpDown cNumericUpDown2 = new CNumericUpDown();
        public CNumericUpDown cNumericUpDown3 = new CNumericUpDown();
        public CNumericUpDown cNumericUpDown4 = new CNumericUpDown();
        public RadioButton radioButton1 = new RadioButton { Text = "全景拼接（估计变换+合成）" };
        public RadioButton radioButton2 = new RadioButton { Text = "全景拼接" };
        public RadioButton radioButton3 = new RadioButton { Text = "左右拼接" };
        public RadioButton radioButton4 = new RadioButton { Text = "上下拼接" };
        public Button btn_run = new Button { Text = "运行", Location = new Point(500, 250) };
        public Label lbl_message = new Label { Location = new Point(500, 285), Size = new Size(250, 125) };

        public UI_Matchimage()
        {
            Instance = this;
            Text = "图像拼接";
            ClientSize = new Size(760, 420);
            string[] names = { "置信度", "配准分辨率(Mpx)", "接缝分辨率(Mpx)", "合成分辨率(Mpx)" };
            CNumericUpDown[] numerics = { cNumericUpDown1, cNumericUpDown2, cNumericUpDown3, cNumericUpDown4 };
            RadioButton[] radioButtons = { radioButton1, radioButton2, radioButton3, radioButton4 };
            for (int i = 0; i < 4; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(500, 14 + 30 * i), AutoSize = true });
                numerics[i].Location = new Point(640, 10 + 30 * i);
                numerics[i].Width = 100;
                radioButtons[i].Location = new Point(500, 135 + 28 * i);
                radioButtons[i].Width = 250;
                Controls.Add(numerics[i]);
                Controls.Add(radioButtons[i]);
            }
            btn_run.Click += btn_run_Click;
            Controls.AddRange(new Control[] { hWindow_Final1, btn_run, lbl_message });
        }

        /// <summary>
        /// 把窗口的参数交给工具并运行，显示结果信息
        /// </summary>
        private void btn_run_Click(object sender, EventArgs e)
        {
            matchImage.PanoConfidenceThresh = cNumericUpDown1.Value;
            matchImage.RegistrationResol = cNumericUpDown2.Value;
            matchImage.SeamEstimationResol = cNumericUpDown3.Value;
            matchImage.CompositingResol = cNumericUpDown4.Value;
            matchImage.StitcherModeType = radioButton1.Checked ? 1 : radioButton2.Checked ? 2 : radioButton3.Checked ? 3 : 4;
            lbl_message.Text = (matchImage.ExeModule() ? "运行成功。" : "运行失败：") + matchImage.ErrorMessage;
        }
    }
}
