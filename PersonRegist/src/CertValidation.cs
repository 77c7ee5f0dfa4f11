/*
 * Opens a TLS connection to a camera only to inspect its certificate, mapping the validation
 * errors seen during the handshake to a small result enum.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace PersonRegist
{
	/// <summary>
	/// カメラの SSL 証明書確認
	/// </summary>
	public static class CertValidation
	{
		public enum SslPolicyErrorsJsonCustom
		{
			/// <summary>
			/// None is 0; callers compare the int value with 0 to decide whether the check passed.
			/// </summary>
			None,
			CertificateErrors,
			ExpiredDate,
			NameMismatch,
		}

		// ip:port と TLS 接続して証明書を確認する。接続できない場合は None（接続エラーは映像開始で判定）
		public static SslPolicyErrorsJsonCustom Validate(string ip, int port)
		{
			SslPolicyErrorsJsonCustom result = SslPolicyErrorsJsonCustom.None;
			try
			{
				using (TcpClient client = new TcpClient(ip, port))
				using (SslStream ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) =>
				{
					// A name mismatch wins over every other error; any other error becomes
					// CertificateErrors unless the chain reports a not-time-valid certificate,
					// which becomes ExpiredDate.
					if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
					{
						result = SslPolicyErrorsJsonCustom.NameMismatch;
					}
					else if (errors != SslPolicyErrors.None)
					{
						result = SslPolicyErrorsJsonCustom.CertificateErrors;
						if (chain != null && chain.ChainStatus.Any(st => st.Status == X509ChainStatusFlags.NotTimeValid))
						{
							result = SslPolicyErrorsJsonCustom.ExpiredDate;
						}
					}
					// Accepting the certificate lets the handshake finish; the outcome is recorded
					// only through the captured local.
					return true;
				}))
				{
					ssl.AuthenticateAsClient(ip);
				}
			}
			catch (Exception ex)
			{
				// Connection or handshake failures are logged, and the last recorded result is
				// returned, which is None when the callback never ran.
				CommonUtil.Log("MainAp", CommonUtil.Level.Error, "CertValidation " + ip + ":" + port + " : " + ex.Message);
			}
			return result;
		}
	}
}
