/*
 * Hosts the camera video wrapper in WPF and starts live video after an optional certificate check.
 * Also exposes face frame display, snapshot saving and title overlay calls, and logs camera
 * errors.
 */
using System.Windows.Controls;
using Lib_ipropsapi;

namespace PersonRegist
{
	/// <summary>
	/// カメラ映像表示
	/// </summary>
	public partial class UCPsapiView : UserControl
	{
		// 証明書確認結果（CertValidation.SslPolicyErrorsJsonCustom）
		public int certValidationErr = 0;

		public UCPsapiView()
		{
			InitializeComponent();
			this.ipropsapi.OnError += ipropsapi_OnError;
		}

		// ライブ映像開始
		public bool StartLiveCamera(string ip, int port, int channel, string user, string password, bool ssl)
		{
			// Reset on every start so the value reflects the latest attempt.
			this.certValidationErr = 0;
			// The certificate is checked only for SSL when CertificateConfirmation is 1. A nonzero
			// result stops before the camera is touched; a failed connection returns None, so it
			// surfaces at Open or PlayLive instead.
			if (ssl && CommonUtil.GetAsInt("CertificateConfirmation") == 1)
			{
				this.certValidationErr = (int)CertValidation.Validate(ip, port);
				if (this.certValidationErr != 0)
				{
					return false;
				}
			}
			// Closes any previous session first so the new address and credentials take effect on
			// Open.
			this.ipropsapi.Close();
			this.ipropsapi.IPAddr = ip;
			this.ipropsapi.HttpPort = port;
			this.ipropsapi.UserName = user;
			this.ipropsapi.Password = password;
			this.ipropsapi.SecureCommunicationMode = ssl ? 1 : 0;
			if (this.ipropsapi.Open() != 0)
			{
				return false;
			}
			// Plays the given channel with mode 0; a nonzero return code counts as failure.
			return this.ipropsapi.PlayLive(channel, 0) == 0;
		}

		// 顔検出枠の表示・非表示
		public bool DispFaceFrame(bool frameOn)
		{
			return this.ipropsapi.SetIntelligentView(1, frameOn ? 1 : 0) == 0;
		}

		public bool SaveJpeg(string fileName)
		{
			return this.ipropsapi.SaveJpegImage(fileName) == 0;
		}

		public int TitleOperation(int id, int command, string text, int xPosition, int yPosition, int align, string font, int fontSize, int foreColor, int borderColor, int style)
		{
			return this.ipropsapi.TitleOperation(id, command, text, xPosition, yPosition, align, font, fontSize, foreColor, borderColor, style);
		}

		private void ipropsapi_OnError(object sender, OnErrorArgs e)
		{
			CommonUtil.Log("MainAp", CommonUtil.Level.Error, "Camera OnError : " + e.errorCode + " " + e.description);
		}
	}
}
