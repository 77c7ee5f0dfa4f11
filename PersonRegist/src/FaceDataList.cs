/*
 * Copies face detector results into simple rectangles and estimates the eye positions in a face
 * rectangle for the evaluation window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Lib_CFaceDetect;

namespace PersonRegist
{
	/// <summary>
	/// 顔検出結果の一覧
	/// </summary>
	public class FaceDataList
	{
		public class FaceData
		{
			public int X;
			public int Y;
			public int W;
			public int H;
		}

		private readonly List<FaceData> list = new List<FaceData>();

		// 検出結果の先頭 count 件
		public FaceDataList(DetectResult_ex[] results, int count)
		{
			// Stops at the smaller of count and the array length, so count 5 with 3 results gives
			// 3 faces.
			for (int i = 0; i < count && i < results.Length; i++)
			{
				this.list.Add(new FaceData { X = results[i].x, Y = results[i].y, W = results[i].width, H = results[i].height });
			}
		}

		public int Count
		{
			get { return this.list.Count; }
		}

		public FaceData this[int index]
		{
			get { return this.list[index]; }
		}
	}

	/// <summary>
	/// 顔枠から目の位置を求める（正面顔の目: 横 30 % と 70 %、縦 40 %）
	/// </summary>
	public class SimplePRegPointDetectEyes
	{
		public RegEye eye = new RegEye();

		public SimplePRegPointDetectEyes(BitmapImage image, Rect face)
		{
			// A face at (100,50) sized 200x200 gives right eye (160,130) and left eye (240,130);
			// the right eye takes the smaller x.
			this.eye.rightEye = new Point(face.X + face.Width * 0.3, face.Y + face.Height * 0.4);
			this.eye.leftEye = new Point(face.X + face.Width * 0.7, face.Y + face.Height * 0.4);
			this.eye.bEyeRegist = true;
		}
	}
}
