/*
 * Builds JSON request bodies for the face matching server, posts them over HTTP and copies the
 * X-Status and X-ErrorCode response headers into a caller-supplied InterfaceHeader. Registration
 * requests grow with the server version: areas from 400, expiry and deletion type from 500, eye
 * points from 600. Also derives an AES key from a setting and decrypts Base64 fields that carry
 * their own IV.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace PersonRegist
{
	/// <summary>
	/// サーバ応答ヘッダ
	/// </summary>
	public class InterfaceHeader
	{
		public string[] XStatus;
		public string[] XErrorCode;
	}

	public static class FaceMatchingConst
	{
		public const string RES_OK = "OK";
		public const string RES_NG = "NG";
	}

	/// <summary>
	/// サーバとの JSON 電文の作成・送受信
	/// </summary>
	public class JsonUtil
	{
		// 登録者一覧の 1 ページあたりの件数
		public const int COUNT_PER_PAGE = 20;

		/// <summary>
		/// Shared by all instances; every use here serialises dictionaries and lists.
		/// </summary>
		private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

		// JSON を POST し応答本文を返す。接続できない場合は XStatus を NG にして "" を返す
		public string PostJson(string url, string json, InterfaceHeader header)
		{
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				req.Method = "POST";
				req.ContentType = "application/json; charset=utf-8";
				// 10 seconds in milliseconds; a slower server ends in the catch path with status
				// NG.
				req.Timeout = 10000;
				byte[] body = Encoding.UTF8.GetBytes(json);
				req.ContentLength = body.Length;
				using (Stream s = req.GetRequestStream())
				{
					s.Write(body, 0, body.Length);
				}
				using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
				using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
				{
					// A response without X-Status is treated as NG; X-ErrorCode may stay null,
					// which ErrResult handles.
					header.XStatus = res.Headers.GetValues("X-Status") ?? new string[] { FaceMatchingConst.RES_NG };
					header.XErrorCode = res.Headers.GetValues("X-ErrorCode");
					return sr.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				// GetResponse also throws WebException for HTTP error statuses, so those end here
				// as well; XErrorCode keeps whatever value it had before this call.
				CommonUtil.Log("MainAp", CommonUtil.Level.Error, "PostJson " + url + " : " + ex.Message);
				header.XStatus = new string[] { FaceMatchingConst.RES_NG };
				return "";
			}
		}

		public dynamic JsonToDynamicData(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				// Returns null for the empty body that PostJson gives on failure, so callers check
				// the status before reading fields.
				return null;
			}
			return DynamicJson.JsonObject.Parse(text);
		}

		// 登録者一覧要求（typ "1": 一覧, "2": 登録数）
		public string CreateJsonForRegistFaceList(string typ, int page)
		{
			return CreateJsonForRegistFaceList(typ, page, null);
		}

		public string CreateJsonForRegistFaceList(string typ, int page, RegisteredImgCond cond)
		{
			Dictionary<string, object> req = new Dictionary<string, object>();
			req["type"] = typ;
			req["page"] = page;
			req["count_per_page"] = COUNT_PER_PAGE;
			// A null filter sends an empty name, area 0 and an empty expiry, which asks for all
			// persons.
			req["name"] = (cond == null || cond.name == null) ? "" : cond.name;
			req["area_id"] = cond == null ? 0 : cond.area_id;
			req["expire_date_to"] = (cond == null || cond.expire_date_to == null) ? "" : cond.expire_date_to;
			return serializer.Serialize(req);
		}

		// 登録者詳細要求
		public string CreateJsonForRegistDetail(string id)
		{
			Dictionary<string, object> req = new Dictionary<string, object>();
			req["rt_alarm_matching_info_id"] = id;
			return serializer.Serialize(req);
		}

		/// <summary>
		/// The number in the method name picks the version passed on, which decides the optional
		/// fields CreateJsonForRegistImg writes.
		/// </summary>
		public string CreateJsonForRegistImg2(string count, ArrayList list)
		{
			return CreateJsonForRegistImg(count, list, 0);
		}

		public string CreateJsonForRegistImg4(string count, ArrayList list)
		{
			return CreateJsonForRegistImg(count, list, 400);
		}

		public string CreateJsonForRegistImg5(string count, ArrayList list)
		{
			return CreateJsonForRegistImg(count, list, 500);
		}

		public string CreateJsonForRegistImg6(string count, ArrayList list)
		{
			return CreateJsonForRegistImg(count, list, 600);
		}

		// 顔画像登録要求。サーババージョンに応じて項目を追加する
		private string CreateJsonForRegistImg(string count, ArrayList list, int version)
		{
			List<object> registList = new List<object>();
			// Each item must be a RegImageCond with a non-null faces list, or the casting loops
			// throw.
			foreach (RegImageCond cond in list)
			{
				Dictionary<string, object> p = new Dictionary<string, object>();
				p["rt_alarm_matching_info_id"] = cond.rtAlarmMatchingInfoId;
				p["matching_list_id"] = cond.matching_list_id;
				p["last_name"] = cond.lastName;
				p["first_name"] = cond.firstName;
				p["age"] = cond.age;
				p["sex"] = cond.sex;
				p["remarks"] = cond.remarks;
				p["category"] = cond.category;
				p["display_status"] = cond.display_status;
				p["threshold"] = cond.sensitivity;
				p["registration_status"] = cond.registrationStatus;
				p["matching_status"] = cond.matchingStatus;

				List<object> faces = new List<object>();
				foreach (RegFaces face in cond.faces)
				{
					Dictionary<string, object> f = new Dictionary<string, object>();
					f["rt_alarm_matching_info_id"] = face.rtAlarmMatchingInfoId;
					f["img_id"] = face.imgId;
					// Only new faces carry image data; faces already registered are sent by img_id
					// alone.
					if (face.imgBinary != null)
					{
						f["img"] = ToJpegBase64(face.imgBinary);
					}
					// Eye coordinates are truncated to int, so 160.7 is sent as 160.
					if (version >= 600 && face.eye.bEyeRegist)
					{
						Dictionary<string, object> eye = new Dictionary<string, object>();
						eye["right_eye_x"] = (int)face.eye.rightEye.X;
						eye["right_eye_y"] = (int)face.eye.rightEye.Y;
						eye["left_eye_x"] = (int)face.eye.leftEye.X;
						eye["left_eye_y"] = (int)face.eye.leftEye.Y;
						f["eye"] = eye;
					}
					faces.Add(f);
				}
				p["faces"] = faces;

				if (version >= 400)
				{
					p["areagroup"] = cond.areagroup;
				}
				if (version >= 500)
				{
					p["expire_date"] = cond.expire_date;
					p["delete_type_flg"] = cond.delete_type_flg;
				}
				registList.Add(p);
			}

			Dictionary<string, object> req = new Dictionary<string, object>();
			// data_count is sent as the caller's string and is not checked against the list
			// length.
			req["data_count"] = count;
			req["regist_list"] = registList;
			return serializer.Serialize(req);
		}

		// 顔画像（BitmapSource）を Base64 の JPEG にする
		private static string ToJpegBase64(object image)
		{
			// The object must be a BitmapSource; the cast throws for anything else.
			JpegBitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image));
			using (MemoryStream ms = new MemoryStream())
			{
				encoder.Save(ms);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		// 暗号化キー生成（設定値が空なら null）
		public string createEncryptKey(string setting)
		{
			if (string.IsNullOrEmpty(setting))
			{
				return null;
			}
			using (SHA256 sha = SHA256.Create())
			{
				// SHA-256 yields 32 bytes, so the Base64 key decodes to a 256-bit AES key that
				// Decrypt can use.
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(setting)));
			}
		}
	}

	/// <summary>
	/// AES 暗号化項目の復号
	/// </summary>
	public static class CryptgraphyAES
	{
		// text: Base64(IV 16 バイト + AES-CBC/PKCS7 暗号文)、key: Base64 のキー
		public static string Decrypt(string text, string key)
		{
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = Aes.Create())
			{
				aes.Key = Convert.FromBase64String(key);
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				byte[] iv = new byte[16];
				// The first 16 bytes are the IV and the rest is ciphertext. Input under 16 bytes
				// makes this copy throw, and a wrong key or corrupted data fails padding in
				// TransformFinalBlock.
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform dec = aes.CreateDecryptor())
				{
					byte[] plain = dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}
	}
}
