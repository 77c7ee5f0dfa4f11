/*
 * Holds camera connection entries and the server API paths that GetInterfaceUrl appends to the
 * base URL.
 */
namespace LibParamInfo
{
	/// <summary>
	/// カメラ情報
	/// </summary>
	public class CameraItem
	{
		public string CameraType { get; set; }
		public string IPAddr { get; set; }
		public int Channel { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		// コンボボックスには IP アドレスを表示する
		public override string ToString()
		{
			// Combo boxes bound to CameraItem objects show the IP address through this override.
			return this.IPAddr;
		}
	}

	/// <summary>
	/// サーバ I/F のキー（URL のパス）
	/// </summary>
	public static class ParameterInfo
	{
		public const string KEY2_GET_SERVER_VERSION = "api/getServerVersion";
		public const string KEY2_GET_REGISTERED_IMG2 = "api/getRegisteredImg2";
		public const string KEY2_REGISTER_IMG2 = "api/registerImg2";
		public const string KEY2_GET_REGISTERED_DETAIL = "api/getRegisteredDetail";
	}
}
