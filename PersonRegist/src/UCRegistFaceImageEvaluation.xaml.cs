/*
 * Shows a face image with its face rectangle and estimated eye marks so the user can move either
 * eye by clicking. OK keeps the edited positions in eye, and cancel restores the estimate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PersonRegist
{
	/// <summary>
	/// 顔画像評価（顔枠と目の位置の確認・修正）
	/// </summary>
	public partial class UCRegistFaceImageEvaluation : ucDateTimeContainWindow
	{
		public ImageSource imgSrc = null;
		public Rect face;
		// 確定した目の位置
		public RegEye eye = new RegEye();

		/// <summary>
		/// Kept apart from eye so that cancel can restore the estimate after edits.
		/// </summary>
		private RegEye detectedEye = new RegEye();

		public UCRegistFaceImageEvaluation()
		{
			InitializeComponent();
		}

		/// <summary>
		/// imgSrc and face must be set before this call, and imgSrc must be a BitmapSource.
		/// </summary>
		public void initializeWindow()
		{
			BitmapSource bmp = (BitmapSource)this.imgSrc;
			this.image.Source = bmp;
			// Sizing the image and canvas to the pixel size keeps the canvas and face coordinates
			// both in image pixels.
			this.image.Width = this.canvasImage.Width = bmp.PixelWidth;
			this.image.Height = this.canvasImage.Height = bmp.PixelHeight;

			Canvas.SetLeft(this.rectFace, this.face.X);
			Canvas.SetTop(this.rectFace, this.face.Y);
			this.rectFace.Width = this.face.Width;
			this.rectFace.Height = this.face.Height;

			this.detectedEye.Copy(new SimplePRegPointDetectEyes(this.imgSrc as BitmapImage, this.face).eye);
			this.eye.Copy(this.detectedEye);
			this.UpdateEyeMarks();
		}

		// 目の印と、顔サイズ・目間距離（ピクセル）を表示
		private void UpdateEyeMarks()
		{
			// Offsets by half the mark size so each mark is centred on its point.
			Canvas.SetLeft(this.markRightEye, this.eye.rightEye.X - this.markRightEye.Width / 2);
			Canvas.SetTop(this.markRightEye, this.eye.rightEye.Y - this.markRightEye.Height / 2);
			Canvas.SetLeft(this.markLeftEye, this.eye.leftEye.X - this.markLeftEye.Width / 2);
			Canvas.SetTop(this.markLeftEye, this.eye.leftEye.Y - this.markLeftEye.Height / 2);
			// Eyes at (160,130) and (240,130) give a distance of 80.
			double distance = (this.eye.leftEye - this.eye.rightEye).Length;
			this.txtInfo.Text = string.Format(Properties.Resources.STR_EVAL_INFO, Math.Round(this.face.Width), Math.Round(this.face.Height), Math.Round(distance));
		}

		// クリック位置に近い方の目の印を移動する
		private void canvasImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point pos = e.GetPosition(this.canvasImage);
			// The nearer eye moves; an exact tie moves the right eye.
			if ((pos - this.eye.rightEye).Length <= (pos - this.eye.leftEye).Length)
			{
				this.eye.rightEye = pos;
			}
			else
			{
				this.eye.leftEye = pos;
			}
			this.UpdateEyeMarks();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		// キャンセル時は検出した位置に戻す
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.eye.Copy(this.detectedEye);
			this.Close();
		}
	}
}
