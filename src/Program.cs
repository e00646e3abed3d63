using System;
using System.Linq;
using System.Windows.Forms;

namespace ZenviNo
{
    public static class Program
    {
        /// <summary>
        /// 程序入口，参数为要拼接的图像文件
        /// </summary>
        [STAThread]
        static void Main(string[] files)
        {
            Application.Run(Start(files));
        }

        /// <summary>
        /// 先建窗口（OpenCV 须在第一个窗体之后加载），再建流程及其页、发布图像文件列表、加入链接到它的图像拼接工具
        /// </summary>
        public static UI_Job Start(string[] files)
        {
            UI_Job ui_Job = new UI_Job();
            UI_Matchimage ui_Matchimage = new UI_Matchimage();
            Cthread job = new Cthread("流程1");
            ui_Job.tbc_jobs.TabPages.Add(job.jobName);
            job.AddOutPutParam("图像文件", DataType.ImageFiles.ToString(), files.ToList());
            MatchImage matchImage = new MatchImage { Linkstring = "图像文件" };
            job.AddTool(matchImage);
            ui_Matchimage.matchImage = matchImage;
            matchImage.LoadForm();
            ui_Job.Show();
            ui_Matchimage.Show(ui_Job);
            matchImage.Getimage();
            return ui_Job;
        }
    }
}
