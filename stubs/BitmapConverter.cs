// 替身（stand-in）：OpenCvSharp4.Extensions 在此不可得。只含 ToBitmap 与 ToMat，逐行复制像素：
// 8UC3 ⇄ Format24bppRgb，8UC4 ⇄ Format32bppArgb（其他格式的 Bitmap 先由 GDI+ 转为 32 位）。
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>
        /// Mat 转 Bitmap
        /// </summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            if (src.Empty())
                throw new ArgumentException("空图像无法转为 Bitmap");
            PixelFormat format = src.Type() == MatType.CV_8UC3 ? PixelFormat.Format24bppRgb
                : src.Type() == MatType.CV_8UC4 ? PixelFormat.Format32bppArgb
                : throw new NotSupportedException("不支持的图像类型：" + src.Type());
            Bitmap dst = new Bitmap(src.Width, src.Height, format);
            Copy(dst, src, false);
            return dst;
        }

        /// <summary>
        /// Bitmap 转 Mat
        /// </summary>
        public static Mat ToMat(this Bitmap src)
        {
            Mat dst = new Mat(src.Height, src.Width, src.PixelFormat == PixelFormat.Format24bppRgb ? MatType.CV_8UC3 : MatType.CV_8UC4);
            Copy(src, dst, true);
            return dst;
        }

        private static void Copy(Bitmap bitmap, Mat mat, bool toMat)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                toMat ? ImageLockMode.ReadOnly : ImageLockMode.WriteOnly,
                mat.Channels() == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb);
            byte[] row = new byte[bitmap.Width * mat.Channels()];
            for (int y = 0; y < bitmap.Height; y++)
            {
                IntPtr bitmapRow = data.Scan0 + y * data.Stride, matRow = mat.Data + (int)(y * mat.Step());
                Marshal.Copy(toMat ? bitmapRow : matRow, row, 0, row.Length);
                Marshal.Copy(row, 0, toMat ? matRow : bitmapRow, row.Length);
            }
            bitmap.UnlockBits(data);
        }
    }
}
