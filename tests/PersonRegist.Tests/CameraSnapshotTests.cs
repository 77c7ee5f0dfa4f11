/*
 * Takes a snapshot through the live-view object, expecting 0 from each call and a 640-pixel-wide
 * JPEG. It then runs face detection on that file and checks that exactly one face comes back with
 * the expected position and size.
 */
using System.Drawing;
using System.IO;
using Lib_CFaceDetect;
using Lib_ipropsapi;
using Xunit;

namespace PersonRegist.Tests
{
	public class CameraSnapshotTests
	{
		[Fact]
		public void LiveCameraSnapshotGivesOneDetectedFace()
		{
			// A fixed file name in the temp folder, overwritten on every run.
			string file = Path.Combine(Path.GetTempPath(), "snapshot_test.jpg");
			using (Ipropsapi view = new Ipropsapi())
			{
				view.IPAddr = "127.0.0.1";
				view.HttpPort = 80;
				Assert.Equal(0, view.Open());
				Assert.Equal(0, view.PlayLive(1, 0));
				Assert.Equal(0, view.TitleOperation(1, 1, "text", 200, 150, 1, "MS UI Gothic", 12, 16777215, 0, 0));
				Assert.Equal(0, view.SaveJpegImage(file));
			}
			using (Image img = Image.FromFile(file))
			{
				Assert.Equal(640, img.Width);
			}

			// Two result slots are given, but the detection code shown fills only the first and
			// sets count to 1.
			DetectResult_ex[] results = { new DetectResult_ex(), new DetectResult_ex() };
			int count = 0;
			using (CFaceDetect detect = new CFaceDetect())
			{
				Assert.True(detect.init(640, 640));
				// The return code is not checked; when detection fails, count stays 0 and the
				// Count assertion fails instead.
				detect.ExecDetect(file, ref count, results, 1, 640);
			}
			FaceDataList faces = new FaceDataList(results, count);
			Assert.Equal(1, faces.Count);
			// For a 640×480 image, the detection code shown uses side = min(640, 480) / 2 = 240, x
			// = (640 - 240) / 2 = 200 and y = (480 - 240) / 2 = 120.
			Assert.Equal(200, faces[0].X);
			Assert.Equal(120, faces[0].Y);
			Assert.Equal(240, faces[0].W);
		}
	}
}
