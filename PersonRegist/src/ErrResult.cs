/*
 * Turns a failed server call, or a known server status, into the message and detail text shown by
 * the error dialog.
 */
namespace PersonRegist
{
	/// <summary>
	/// 顔登録時のサーバ状態
	/// </summary>
	public static class UCRegistFaceImage
	{
		public enum SERVER_STATUS
		{
			SERVER_OK,
			DISCONNECT,
			REGIST_MAX,
			DISPLAY_MAX,
		}
	}

	/// <summary>
	/// エラーダイアログに表示する内容
	/// </summary>
	public class ErrResult
	{
		public string Message { get; private set; }
		public string Detail { get; private set; }

		// サーバ応答からのエラー。エラーコードが無ければ接続エラー
		public ErrResult(int errCode, InterfaceHeader header)
		{
			// Prefers the first error code in the response header. Without one, a nonzero errCode
			// such as 3 becomes "3". With neither, the failure is reported as a disconnection with
			// empty detail.
			string code = (header.XErrorCode != null && header.XErrorCode.Length > 0) ? header.XErrorCode[0] : null;
			if (code == null && errCode != 0)
			{
				code = errCode.ToString();
			}
			if (code == null)
			{
				this.Message = Properties.Resources.STR_ERR_DISCONNECT;
				this.Detail = "";
			}
			else
			{
				this.Message = Properties.Resources.STR_ERR_SERVER;
				this.Detail = string.Format(Properties.Resources.STR_ERR_CODE, code);
			}
		}

		public ErrResult(UCRegistFaceImage.SERVER_STATUS status)
		{
			this.Detail = "";
			switch (status)
			{
				case UCRegistFaceImage.SERVER_STATUS.REGIST_MAX:
					this.Message = Properties.Resources.STR_ERR_REGIST_MAX;
					break;
				case UCRegistFaceImage.SERVER_STATUS.DISPLAY_MAX:
					this.Message = Properties.Resources.STR_ERR_DISPLAY_MAX;
					break;
				// SERVER_OK and DISCONNECT both land here and show the disconnect message.
				default:
					this.Message = Properties.Resources.STR_ERR_DISCONNECT;
					break;
			}
		}
	}
}
