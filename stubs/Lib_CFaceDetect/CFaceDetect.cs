// スタンドイン: 顔検出エンジンの代わり。実際の検出は行わず、画像の短辺の半分の正方形を
// 画像中央に 1 件の顔として報告する。
namespace Lib_CFaceDetect
{
    using System;
    using System.Drawing;

    public class DetectResult_ex
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    public class CFaceDetect : IDisposable
    {
        public bool init(int width, int height)
        {
            return width > 0 && height > 0;
        }

        // 検出した顔の数を count に、枠を results に返す。0 で成功
        public int ExecDetect(string fileName, ref int count, DetectResult_ex[] results, int mode, int size)
        {
            count = 0;
            try
            {
                using (Image img = Image.FromFile(fileName))
                {
                    int side = Math.Min(img.Width, img.Height) / 2;
                    if (side <= 0 || results.Length == 0)
                    {
                        return 0;
                    }
                    results[0].x = (img.Width - side) / 2;
                    results[0].y = (img.Height - side) / 2;
                    results[0].width = side;
                    results[0].height = side;
                    count = 1;
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void Dispose()
        {
        }
    }
}
