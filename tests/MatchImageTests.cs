using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using HalconDotNet;
using Xunit;

namespace ZenviNo
{
    /// <summary>
    /// 图像拼接工具的测试：经启动方法建立流程，由窗口的运行按钮运行
    /// </summary>
    public class MatchImageTests
    {
        static string Save(Bitmap bitmap, string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "zenvino_" + name + ".png");
            bitmap.Save(path);
            return path;
        }

        static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// 启动程序，选中模式后点击运行
        /// </summary>
        static UI_Matchimage Run(int mode, params string[] files)
        {
            Program.Start(files);
            UI_Matchimage ui = UI_Matchimage.Instance;
            new[] { ui.radioButton1, ui.radioButton2, ui.radioButton3, ui.radioButton4 }[mode - 1].Checked = true;
            ui.btn_run.PerformClick();
            return ui;
        }

        static HImage Published()
        {
            return (HImage)Cthread.FindJobByName("流程1").GetOutPutParamByName("图像", DataType.HImage);
        }

        static Color Shown(UI_Matchimage ui, int x, int y)
        {
            return ((Bitmap)ui.hWindow_Final1.hWindowControl1.BackgroundImage).GetPixel(x, y);
        }

        [Fact]
        public void Start_OpensJobTabAndToolWindowWithDefaults()
        {
            string red = Save(Filled(30, 20, Color.Red), "red");
            UI_Job ui_Job = Program.Start(new[] { red, red });
            UI_Matchimage ui = UI_Matchimage.Instance;
            Assert.Equal("流程1", ui_Job.tbc_jobs.TabPages[0].Text);
            Assert.True(ui.Visible);
            Assert.Equal(new[] { 1.0, 0.6, 0.1, 2 }, new[] { ui.cNumericUpDown1.Value, ui.cNumericUpDown2.Value, ui.cNumericUpDown3.Value, ui.cNumericUpDown4.Value });
            Assert.True(ui.radioButton3.Checked);
        }

        [Fact]
        public void Preview_ShowsFirstLinkedImageOnlyWhileItsJobTabIsSelected()
        {
            string blue = Save(Filled(30, 20, Color.Blue), "blue"), red = Save(Filled(30, 20, Color.Red), "red");
            UI_Job ui_Job = Program.Start(new[] { blue, red });
            UI_Matchimage ui = UI_Matchimage.Instance;
            Assert.Equal(Color.Blue.ToArgb(), Shown(ui, 0, 0).ToArgb());

            new Cthread("流程2");
            ui_Job.tbc_jobs.TabPages.Add("流程2");
            ui_Job.tbc_jobs.SelectedIndex = 1;
            ui.hWindow_Final1.hWindowControl1.BackgroundImage = null;
            Assert.True(ui.matchImage.Getimage());
            Assert.Null(ui.hWindow_Final1.hWindowControl1.BackgroundImage);
        }

        [Fact]
        public void Tile_SideBySideAndOneAboveAnother_ShowsAndPublishesResult()
        {
            string red = Save(Filled(30, 20, Color.Red), "red"), blue = Save(Filled(30, 20, Color.Blue), "blue");
            foreach (var tile in new[] { new { Mode = 3, Width = 60, Height = 20 }, new { Mode = 4, Width = 30, Height = 40 } })
            {
                UI_Matchimage ui = Run(tile.Mode, red, blue);
                Assert.Equal(new Size(tile.Width, tile.Height), new Size(ui.matchImage.MyImageOut.Cols, ui.matchImage.MyImageOut.Rows));
                Assert.Equal(new Size(tile.Width, tile.Height), ui.matchImage.ResultImage.Size);
                int width, height;
                Published().GetImageSize(out width, out height);
                Assert.Equal(new Size(tile.Width, tile.Height), new Size(width, height));
                Assert.Equal(Color.Red.ToArgb(), Shown(ui, 0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), Shown(ui, tile.Width - 1, tile.Height - 1).ToArgb());
            }
        }

        [Fact]
        public void Stitch_OverlappingCrops_GivesPanoramaAsWideAsTexture()
        {
            Bitmap texture = Filled(600, 400, Color.White);
            Random random = new Random(1);
            using (Graphics g = Graphics.FromImage(texture))
                for (int i = 0; i < 400; i++)
                    g.FillEllipse(new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))),
                        random.Next(600), random.Next(400), random.Next(5, 40), random.Next(5, 40));
            string left = Save(texture.Clone(new Rectangle(0, 0, 380, 400), texture.PixelFormat), "left");
            string right = Save(texture.Clone(new Rectangle(220, 0, 380, 400), texture.PixelFormat), "right");
            foreach (int mode in new[] { 1, 2 })
            {
                UI_Matchimage ui = Run(mode, left, right);
                Assert.StartsWith("运行成功", ui.lbl_message.Text);
                Assert.InRange(ui.matchImage.MyImageOut.Cols, 540, 660);
                int width, height;
                Published().GetImageSize(out width, out height);
                Assert.Equal(ui.matchImage.MyImageOut.Cols, width);
            }
        }

        [Fact]
        public void ImageTile_ImageList_GivesResultImage()
        {
            new UI_Job(); // 先建窗体，再加载 OpenCV（GTK 2 与 GTK 3 不能反过来）
            MatchImage matchImage = new MatchImage { StitcherModeType = 3 };
            string message = null;
            Assert.True(matchImage.ImageTile(new List<Image> { Filled(30, 20, Color.Red), Filled(10, 20, Color.Blue) }, null, ref message));
            Assert.Equal(new Size(40, 20), matchImage.ResultImage.Size);
            Assert.Equal(40, matchImage.MyImageOut.Cols);
        }

        [Fact]
        public void Run_Failures_ShowErrorMessageInWindow()
        {
            string missing = Path.Combine(Path.GetTempPath(), "zenvino_missing.png");
            string red = Save(Filled(30, 20, Color.Red), "red"), blue = Save(Filled(30, 20, Color.Blue), "blue");
            string wide = Save(Filled(16400, 2, Color.Red), "wide");
            Assert.Equal("运行失败：无法读取：" + missing, Run(2, missing, red).lbl_message.Text);
            Assert.Equal("运行失败：图像宽度已达转换极限，无法显示！", Run(3, wide, wide).lbl_message.Text);
            UI_Matchimage ui = Run(3, red, blue);
            ui.radioButton2.Checked = true;
            ui.btn_run.PerformClick(); // 先前成功的结果不能再作为这次的输出
            Assert.StartsWith("运行失败：无法拼接图像, 错误代码 = ", ui.lbl_message.Text);
        }
    }
}
