/*
 * Combines several image files into one picture as a step of a job, either with the OpenCV
 * panorama stitcher or by joining the images side by side or top to bottom. ExeModule drives each
 * run. Getimage fetches a list of file paths from a linked output of the owning job and previews
 * the first file. The mode number then picks Stitcher (types up to 2) or ImageTile (types 3 and
 * up). Both paths leave the result in myImageOut as a Mat and in MyResultImage as a Bitmap, and
 * report failure through MyErrorMessage and a false return. ExeModule converts the Bitmap to a
 * Halcon image, shows it and publishes it as the output named 图像.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using System.Windows.Forms;
using HalconDotNet;
using System.ComponentModel;
using System.Linq;
using OpenCvSharp.Extensions;
namespace ZenviNo
{
    [Serializable]
    [Category("图像处理")]
    [DisplayName("图像拼接")]
    public class MatchImage : ToolBase
    {
        /// <summary>
        /// Job that owns this tool. Getimage refreshes it from GetJob on every call and uses it to
        /// look up linked outputs.
        /// </summary>
        [NonSerialized]
        private Cthread unitCell = null;//控制模块
        [NonSerialized]
        private object sender = null; //标准方法输入变量

        /// <summary>
        /// Name of the linked output that supplies the file paths. While it is null, Getimage
        /// fetches nothing and myImageFiles keeps whatever it held before.
        /// </summary>
        internal string Linkstring;
        [NonSerialized]
        private HImage inputimage;
        
        List<string> myImageFiles; // 输入引用的文件路径数组
        List<Image> myImages;//输入的Image列表图像
        /// <summary>
        /// Not serialized, so it is null after deserialization. Stitcher creates it only when it is
        /// null, while each ImageTile call replaces it.
        /// </summary>
        [NonSerialized]
        private Mat myImageOut = null; //单张输出Mat图像
        List<Image> OutImages;//输出Image列表图像
        private Image MyResultImage;//Image图像
        private string MyErrorMessage; //错误信息
        /// <summary>
        /// Passed to Stitcher.Create and separate from MyStitcherModeType, which only chooses the
        /// code path.
        /// </summary>
        private Stitcher.Mode MyStitcherMode;//拼接模式
        /// <summary>
        /// These four tuning values start at 0 and are copied onto a new OpenCV Stitcher on every
        /// Stitcher call, so a change takes effect on the next run.
        /// </summary>
        double MyPanoConfidenceThresh = 0;//全景拼接置信度（0~1）
        double MyRegistrationResol = 0;//配准分辨率（单位Mpx）
        double MySeamEstimationResol = 0;//接碎分辨率（单位Mpx）
        double MyCompositingResol = 0;//图像合成的分辨率（单位Mpx）
        bool MyWaveCorrect = false;
        /// <summary>
        /// 1 estimates the transform and then composes, 2 stitches in one call, 3 joins images
        /// horizontally, 4 joins them vertically.
        /// </summary>
        int MyStitcherModeType = 0;


        //输入引用的文件路径数组
        public List<string> MyImageFiles
        {
            get
            {
                return myImageFiles;
            }

            set
            {
                myImageFiles = value;
            }
        }

        public List<Image> MyImages
        {
            get
            {
                return myImages;
            }

            set
            {
                myImages = value;
            }
        }



        public Mat MyImageOut
        {
            get
            {
                return myImageOut;
            }

            set
            {
                myImageOut = value;
            }
        }
        public List<Image> ResultImages
        {
            get
            {
                return OutImages;
            }

            set
            {
                OutImages = value;
            }
        }

        public Image ResultImage
        {
            get
            {
                return MyResultImage;
            }

            set
            {
                MyResultImage = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return MyErrorMessage;
            }

            set
            {
                MyErrorMessage = value;
            }
        }

        public double PanoConfidenceThresh
        {
            get
            {
                return MyPanoConfidenceThresh;
            }

            set
            {
                MyPanoConfidenceThresh = value;
            }
        }

        public double RegistrationResol
        {
            get
            {
                return MyRegistrationResol;
            }

            set
            {
                MyRegistrationResol = value;
            }
        }

        public double SeamEstimationResol
        {
            get
            {
                return MySeamEstimationResol;
            }

            set
            {
                MySeamEstimationResol = value;
            }
        }

        public double CompositingResol
        {
            get
            {
                return MyCompositingResol;
            }

            set
            {
                MyCompositingResol = value;
            }
        }

        public bool WaveCorrect
        {
            get
            {
                return MyWaveCorrect;
            }

            set
            {
                MyWaveCorrect = value;
            }
        }

        public Stitcher.Mode StitcherMode
        {
            get
            {
                return MyStitcherMode;
            }

            set
            {
                MyStitcherMode = value;
            }
        }

        public int StitcherModeType
        {
            get
            {
                return MyStitcherModeType;
            }

            set
            {
                MyStitcherModeType = value;
            }
        }


        /// <summary>
        /// 图像拼接
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="StitcherModeType"></param>
        /// <param name="MyErrorMessage"></param>
        /// <returns></returns>
        public bool Stitcher(List<string> SourcePath, int StitcherModeType, ref string MyErrorMessage)
        {
            // Any failure, whether returned or thrown, ends in a false return with the reason in
            // MyErrorMessage.
            try
            {
                if (SourcePath == null || SourcePath.Count < 1)
                { MyErrorMessage = "至少选择一张图像！"; return false; }

                List<Mat> mats = new List<Mat>();
                foreach (var path in SourcePath)
                {
                    // ImRead returns an empty Mat for a missing or unreadable file instead of
                    // throwing. One bad path aborts the whole call before any stitching.
                    Mat mat = Cv2.ImRead(path, ImreadModes.Color);
                    if (mat.Empty())
                    { MyErrorMessage = ("无法读取：" + path); return false; }
                    mats.Add(mat);
                }
                if (mats.Count < 1)
                { MyErrorMessage = "有效图像为0！"; return false; }

                // The stitcher is built from the StitcherMode property, not from the integer
                // argument, which only selects the one-step or two-step call below.
                OpenCvSharp.Stitcher stitcher = OpenCvSharp.Stitcher.Create(StitcherMode);
                stitcher.PanoConfidenceThresh = MyPanoConfidenceThresh;
                stitcher.RegistrationResol = MyRegistrationResol;
                stitcher.SeamEstimationResol = MySeamEstimationResol;
                stitcher.CompositingResol = MyCompositingResol;
                stitcher.WaveCorrection = MyWaveCorrect;

                // The output Mat is reused across runs when it already exists, and the stitcher
                // writes into it.
                if (myImageOut == null)
                    myImageOut = new Mat();

                OpenCvSharp.Stitcher.Status sts = OpenCvSharp.Stitcher.Status.OK;

                // Type 1 splits registration and composition. ComposePanorama runs only if
                // estimation returned OK, so the reported status is the first one that failed.
                if (StitcherModeType == 1)
                {
                    sts = stitcher.EstimateTransform(mats);
                    if (sts == OpenCvSharp.Stitcher.Status.OK) sts = stitcher.ComposePanorama(myImageOut);
                }
                if (StitcherModeType == 2)
                {
                    // Type 2 lets OpenCV register and compose in a single call.
                    sts = stitcher.Stitch(mats, myImageOut);
                }

                if (sts != OpenCvSharp.Stitcher.Status.OK)
                {
                    // The status enum name is appended, which lets the message tell too few
                    // matching images apart from other failures.
                    MyErrorMessage = ("无法拼接图像, 错误代码 = " + sts);
                    return false;
                }
                else
                {
                    // MyImageOut returns the same field the stitcher wrote into, so this Bitmap is
                    // the finished panorama.
                    MyResultImage = MyImageOut.ToBitmap();

                    return true;
                }
            }
            catch (Exception ex)
            { MyErrorMessage =  ex.Message;return false; }
        }

        /// <summary>
        /// OpenCV拼接image数组
        /// </summary>
        /// <param name="SourceImages"></param>
        /// <param name="ResultImgae"></param>
        /// <param name="MyErrorMessage"></param>
        /// <returns></returns>
        public bool ImageTile(List<Image> SourceImages, Image ResultImgae, ref string MyErrorMessage)
        {
            try
            {
                if (SourceImages == null || SourceImages.Count < 1)
                {
                    MyErrorMessage = "至少选择一张图像！"; ResultImgae = null;return false;
                }

                List<Mat> mats = new List<Mat>();
                foreach (var path in SourceImages)
                {
                    // Each Image is copied into a new Bitmap before conversion, so the caller's
                    // Image is only read.
                    Mat mat = new Bitmap(path).ToMat();
                    if (mat.Empty())
                    {
                        MyErrorMessage = ("无法读取：" + path.ToString());
                        ResultImgae = null;
                        return false;
                    }

                    mats.Add(mat);
                }
                if (mats.Count < 1)
                {
                    MyErrorMessage = "无效图像文件！";ResultImgae = null; return false;
                }

                myImageOut = new Mat();

                // HConcat needs every Mat to have the same row count and type, and VConcat needs
                // the same column count. A mismatch throws and lands in the catch. For example,
                // two 640×480 images give 1280×480 horizontally or 640×960 vertically.
                if (MyStitcherModeType == 3) { Cv2.HConcat(mats, myImageOut);}
                if (MyStitcherModeType == 4) { Cv2.VConcat(mats, myImageOut); }

                MyResultImage = myImageOut.ToBitmap();
                ResultImgae = myImageOut.ToBitmap();
                return true;
            }
            catch (Exception ex)
            {

                MyErrorMessage = ex.Message;
                ResultImgae = null;
                return false;
            }
        }
        /// <summary>
        /// 图像拼接重载
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="ResultImgae"></param>
        /// <param name="MyErrorMessage"></param>
        /// <returns></returns>
        public bool ImageTile(List<string> SourcePath, Image ResultImgae, ref string MyErrorMessage)
        {
            try
            {
                if (SourcePath == null || SourcePath.Count < 1)
                {
                    MyErrorMessage = "至少选择一张图像";ResultImgae = null; return false;
                }

                List<Mat> mats = new List<Mat>();
                foreach (var path in SourcePath)
                {
                    // This is the overload ExeModule calls. The Bitmap constructor throws on a
                    // missing file, so that case is reported through the catch rather than the
                    // Empty check.
                    Mat mat = new Bitmap(path).ToMat();
                    if (mat.Empty())
                    {
                        MyErrorMessage = ("无法读取图像" + path.ToString());
                        ResultImgae = null;
                        return false;
                    }

                    mats.Add(mat);
                }
                if (mats.Count < 1)
                {
                    MyErrorMessage = "无效图像！";
                    ResultImgae = null;
                    return false;
                }

                myImageOut = new Mat();

                // Same joining rule as the Image-list overload. The mode comes from the field, not
                // from an argument.
                if (MyStitcherModeType == 3) { Cv2.HConcat(mats, myImageOut);}
                if (MyStitcherModeType == 4) { Cv2.VConcat(mats, myImageOut); }

                MyResultImage = myImageOut.ToBitmap();
                ResultImgae = myImageOut.ToBitmap();
                return true;
            }
            catch (Exception ex)
            { MyErrorMessage = ex.Message;return false;}
        }

        /// <summary>
        /// 获取image
        /// </summary>
        /// <returns></returns>
        public bool Getimage()
        {
            try
            {
                // The sender check and the GetJob refresh share a line. unitCell is reassigned on
                // every call, whatever sender holds.
                if (sender == null) sender = new object(); unitCell = GetJob();
                // The requested data type comes from the link control on the form singleton, so
                // the form must exist before this runs.
                var nametype = UI_Matchimage.Instance.linkControls1.DataType;

                if (Linkstring != null)
                {
                    // If the linked output is not a List<string>, the cast throws. The error is
                    // logged and false is returned, but ExeModule ignores that return value and
                    // goes on with the earlier list.
                    sender = unitCell.GetOutPutParamByName(Linkstring, nametype); myImageFiles = (List<string>)sender;
                    if (UI_Matchimage.Instance.Visible)
                    {
                        // The preview is drawn only when the form is visible and this tool's job
                        // is the one on the selected job tab.
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Job.M_instance.tbc_jobs.SelectedTab.Text).jobName)
                        {

                            if (inputimage == null) inputimage = new HImage();
                            // Only the first path is previewed. An empty list throws here and is
                            // logged.
                            inputimage.ReadImage(myImageFiles[0]);

                            UI_Matchimage.Instance.hWindow_Final1.HobjectToHimage(inputimage);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {

                Log.SaveError(ex);
                return false;
            }
        }

        /// <summary>
        /// Bitmap转HOject格式
        /// </summary>
        /// <param name="Image"></param>
        /// <returns></returns>
        static HObject Bitmap2HObject(Image Image)
        {
            HObject ho_Image;
            System.Drawing.Bitmap bit = new Bitmap(Image);
            Rectangle Rect = new Rectangle(0, 0, bit.Width, bit.Height);
            System.Drawing.Imaging.BitmapData data = bit.LockBits(Rect,
                 System.Drawing.Imaging.ImageLockMode.ReadOnly, bit.PixelFormat);
            // The locked pixels are read as four bytes per pixel in blue, green, red, unused
            // order, at the bitmap's width and height.
            HOperatorSet.GenImageInterleaved(out ho_Image, data.Scan0, "bgrx", bit.Width, bit.Height,
                0, "byte", bit.Width, bit.Height, 0, 0, -1, 0);
            bit.UnlockBits(data);
            return ho_Image;
        }

        private static HImage Bitmap2HImage_24(System.Drawing.Bitmap bImage24)//将系统中的Bitmap格式的图像转换为Halcon中的HImage格式的图像,bImage24为24位Bitmap格式图像
        {
            HImage hImage = new HImage();
            System.Drawing.Imaging.BitmapData bitmapData;
            Rectangle rect;
            IntPtr Scan0;
            rect = new Rectangle(0, 0, bImage24.Width, bImage24.Height);
            // Redrawing into a new 24-bit bitmap makes the locked buffer three bytes per pixel in
            // bgr order, whatever format the input had.
            Bitmap bImage24Copy = new Bitmap(bImage24.Width, bImage24.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics dc = Graphics.FromImage(bImage24Copy);
            dc.DrawImage(bImage24, rect);
            dc.Dispose();
            bImage24 = bImage24Copy;

            bitmapData = bImage24.LockBits(rect,
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Scan0 = bitmapData.Scan0;
            // The pixels are read from the 24-bit copy, not from the caller's bitmap.
            hImage.GenImageInterleaved(Scan0, "bgr", bImage24.Width, bImage24.Height, -1, "byte", bImage24.Width, bImage24.Height, 0, 0, -1, 0);
            bImage24.UnlockBits(bitmapData);
            return hImage;

        }
        private static HImage Bitmap2HImage_8(Bitmap bImage8)//将系统中的Bitmap格式的图像转换为Halcon中的HImage格式的图像,bImage8为8位Bitmap格式图像
        {
            HImage hImage = new HImage();
            System.Drawing.Imaging.BitmapData bitmapData;
            Rectangle rect;
            IntPtr Scan0;
            rect = new Rectangle(0, 0, bImage8.Width, bImage8.Height);
            // The data is locked as 8-bit indexed. GenImage1 takes the raw byte values as gray
            // levels and does not apply the palette.
            bitmapData = bImage8.LockBits(rect,
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            Scan0 = bitmapData.Scan0;
            hImage.GenImage1("byte", bImage8.Width, bImage8.Height, Scan0);
            bImage8.UnlockBits(bitmapData);
            return hImage;
        }

        /// <summary>
        /// 修改滑块默认值
        /// </summary>
        internal void LoadForm()
        {
            // Writes only to controls on the tool's form. It does not change any tuning field of
            // this class.
            UI_Matchimage.Instance.cNumericUpDown1.Value = 1.0;
            UI_Matchimage.Instance.cNumericUpDown2.Value = 0.6;
            UI_Matchimage.Instance.cNumericUpDown3.Value = 0.1;
            UI_Matchimage.Instance.cNumericUpDown4.Value = 2;
            UI_Matchimage.Instance.radioButton3.Checked = true;

        }

        public override bool ExeModule()
        {
            // Clears the previous run's error and result, so a failure here cannot show stale
            // output.
            MyErrorMessage = string.Empty;
            MyResultImage = null;
            try
            {

                // The return value is not checked. A failed fetch leaves myImageFiles as it was.
                Getimage();

                // At least two paths are needed. With zero or one path nothing is combined, and
                // the method returns true without publishing an output.
                if (myImageFiles != null && myImageFiles.Count > 1)
                {
                    // 像片拼接
                    if (MyStitcherModeType <= 2)
                    {

                        // Types 0 to 2 go to the OpenCV stitcher. The display is updated only when
                        // stitching succeeds.
                        if (Stitcher(myImageFiles, MyStitcherModeType, ref MyErrorMessage))
                            UI_Matchimage.Instance.hWindow_Final1.HobjectToHimage(Bitmap2HObject(MyResultImage));
                    }
                    //图像 列/行 拼接
                    if (MyStitcherModeType >= 3)
                    {
                        // Types 3 and up join the files in the order the linked list gives them.
                        if (ImageTile(myImageFiles,MyResultImage,ref MyErrorMessage))
                        {
                            // The tiled Mat is checked against 32768 before display. For example,
                            // four 10000-pixel-wide images joined horizontally give 40000 columns
                            // and fail here with the width message.
                            if((MyImageOut.Cols > 32768))
                            {
                                MyErrorMessage = "图像宽度已达转换极限，无法显示！";
                                return false;
                            }
                            if ((MyImageOut.Rows > 32768))
                            {
                                MyErrorMessage = "图像高度已达转换极限，无法显示！";
                                return false;
                            }
                            UI_Matchimage.Instance.hWindow_Final1.HobjectToHimage(Bitmap2HObject(MyResultImage));
                        }
                    }

                    // After a failed stitch or tile, MyResultImage is still null, so the run
                    // returns false with the error message left set.
                    if (MyResultImage != null)
                    {
                        // The output is converted again from the Bitmap, separately from the copy
                        // sent to the window, so the published HImage does not share that object.
                        var outputimg = new HImage(Bitmap2HObject(MyResultImage));
                        AddOutPutParam("图像", DataType.HImage.ToString(), outputimg);
                    }
                    else { return false; }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so the job only sees a false return.
                Log.SaveError(ex);
                return false;
            }
        }
    }
}
