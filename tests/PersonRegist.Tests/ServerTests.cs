/*
 * Tests that start an in-process Server on a free loopback port, with a given version and optional
 * key, then call it over HTTP through JsonUtil and CommonUtil. Helpers pick the port, build a
 * person record, register that person with an image attached to a face, and read the registered
 * count from the list endpoint. Each test wraps its servers in using blocks so they are disposed
 * when the test ends. Between them the tests check version lookup, NG error reporting, encrypted
 * detail fields, reuse of faces on update, and a name filter whose effect depends on the server
 * version.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using FaceMatchingServer;
using LibParamInfo;
using Xunit;

namespace PersonRegist.Tests
{
	// 置き換えサーバを空きポートで起動し、追加・更新・一覧の各処理のサーバ手順を確かめる
	public class ServerTests
	{
		private readonly JsonUtil jsonUtil = new JsonUtil();
		private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

		/// <summary>
		/// Binding to port 0 lets the OS choose an unused port; the listener is stopped at once so
		/// the Server can bind that port.
		/// </summary>
		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// The version passed here is what GetServerVersion later reports, for example 450; a null
		/// key starts an unkeyed server.
		/// </summary>
		private static Server StartServer(int version, string key, out int port)
		{
			port = FreePort();
			Server server = new Server(port, version, key);
			server.Start();
			return server;
		}

		private static string Url(string key, int port)
		{
			return CommonUtil.GetInterfaceUrl(key, "127.0.0.1", port);
		}

		// 新規登録の人物（顔画像付きなら img を入れる）
		private static RegImageCond NewPerson(string id, string name, string remarks, List<int> areas, string expire)
		{
			// The face id is the person id plus ":0", so "p1" gets "p1:0".
			RegFaces face = new RegFaces { rtAlarmMatchingInfoId = id + ":0", imgId = "0" };
			return new RegImageCond
			{
				rtAlarmMatchingInfoId = id, matching_list_id = id, lastName = "", firstName = name, age = "", sex = "-1",
				remarks = remarks, category = "1", areagroup = areas, display_status = "1", sensitivity = "850",
				registrationStatus = "0", matchingStatus = "0", faces = new ArrayList { face },
				expire_date = expire, delete_type_flg = "2"
			};
		}

		// ビルダーの電文の顔に画像を加えて登録する
		private InterfaceHeader RegisterWithImage(int port, RegImageCond person)
		{
			// JavaScriptSerializer turns the builder's JSON into dictionaries and object[] arrays,
			// so an "img" value can be set on face 0 of every regist_list entry before the request
			// is serialized again.
			Dictionary<string, object> req = (Dictionary<string, object>)this.serializer.DeserializeObject(this.jsonUtil.CreateJsonForRegistImg6("1", new ArrayList { person }));
			foreach (object p in (object[])req["regist_list"])
			{
				((Dictionary<string, object>)((object[])((Dictionary<string, object>)p)["faces"])[0])["img"] = "/9j/";
			}
			InterfaceHeader header = new InterfaceHeader();
			// PostJson fills the header, and callers read XStatus from it.
			this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_REGISTER_IMG2, port), this.serializer.Serialize(req), header);
			return header;
		}

		private int DataCount(int port)
		{
			InterfaceHeader header = new InterfaceHeader();
			// In the list test data_count stays 25 while total_count is 23, so this count covers
			// every registration and ignores any filter.
			string ret = this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_IMG2, port), this.jsonUtil.CreateJsonForRegistFaceList("2", 0), header);
			return int.Parse((string)this.jsonUtil.JsonToDynamicData(ret).data_count);
		}

		[Fact]
		public void AddJobReadsVersionRegistersAndReportsNG()
		{
			int port;
			using (StartServer(450, null, out port))
			{
				Assert.Equal(450, CommonUtil.GetServerVersion("127.0.0.1", port));
				// A port with nothing listening yields version 0.
				Assert.Equal(0, CommonUtil.GetServerVersion("127.0.0.1", FreePort()));

				// 顔画像の無い新規登録は NG、エラーコードがヘッダとエラー表示に届く
				InterfaceHeader header = new InterfaceHeader();
				// The Img4 request carries no face image, so the server rejects it with E002 and
				// stores nothing, which is why the count is still 0.
				string json = this.jsonUtil.CreateJsonForRegistImg4("1", new ArrayList { NewPerson("p1", "山田", "", new List<int>(), "") });
				this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_REGISTER_IMG2, port), json, header);
				Assert.Equal(FaceMatchingConst.RES_NG, header.XStatus[0]);
				Assert.Equal("E002", header.XErrorCode[0]);
				// An ErrResult built from entry 0 of the header shows the error code in its Detail
				// text.
				Assert.Contains("E002", new ErrResult(0, header).Detail);
				Assert.Equal(0, this.DataCount(port));

				Assert.Equal(FaceMatchingConst.RES_OK, this.RegisterWithImage(port, NewPerson("p1", "山田", "", new List<int>(), "")).XStatus[0]);
				Assert.Equal(1, this.DataCount(port));
			}
		}

		[Fact]
		public void UpdateJobReadsDetailFromKeyedServerAndKeepsFaces()
		{
			int port;
			using (StartServer(600, "secret", out port))
			{
				// The server uses the key "secret", so detail fields come back encrypted with the
				// key that createEncryptKey derives from that same string.
				Assert.Equal(FaceMatchingConst.RES_OK, this.RegisterWithImage(port, NewPerson("u1", "佐藤", "備考A", new List<int> { 1 }, "2030-01-01T00:00")).XStatus[0]);

				InterfaceHeader header = new InterfaceHeader();
				string ret = this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_DETAIL, port), this.jsonUtil.CreateJsonForRegistDetail("u1"), header);
				Assert.Equal(FaceMatchingConst.RES_OK, header.XStatus[0]);
				dynamic register = this.jsonUtil.JsonToDynamicData(ret);
				string ekey = this.jsonUtil.createEncryptKey("secret");
				Assert.Equal("佐藤", CryptgraphyAES.Decrypt(register.first_name, ekey));
				Assert.Equal("備考A", CryptgraphyAES.Decrypt(register.remarks, ekey));

				// 登録済みの顔は ID だけで送り直す
				RegImageCond update = NewPerson("u1", "佐藤次郎", "", new List<int> { 1 }, "2030-01-01T00:00");
				// The default face is replaced by ids taken from sect_result, with no image; the
				// count staying at 1 shows this request updated the person instead of adding one.
				update.faces.Clear();
				foreach (dynamic key in register.sect_result)
				{
					update.faces.Add(new RegFaces { rtAlarmMatchingInfoId = (string)key.rt_alarm_matching_info_id, imgId = (string)key.img_id });
				}
				this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_REGISTER_IMG2, port), this.jsonUtil.CreateJsonForRegistImg6("1", new ArrayList { update }), header);
				Assert.Equal(FaceMatchingConst.RES_OK, header.XStatus[0]);
				Assert.Equal(1, this.DataCount(port));
				ret = this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_DETAIL, port), this.jsonUtil.CreateJsonForRegistDetail("u1"), header);
				Assert.Equal("佐藤次郎", CryptgraphyAES.Decrypt(this.jsonUtil.JsonToDynamicData(ret).first_name, ekey));

				// The same header is reused; an unknown id returns NG with E003.
				this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_DETAIL, port), this.jsonUtil.CreateJsonForRegistDetail("unknown"), header);
				Assert.Equal(FaceMatchingConst.RES_NG, header.XStatus[0]);
				Assert.Equal("E003", header.XErrorCode[0]);
			}
		}

		[Fact]
		public void ListJobFiltersAndPagesFromVersion500Only()
		{
			int port600, port450;
			using (StartServer(600, null, out port600))
			using (StartServer(450, null, out port450))
			{
				// Each server gets 25 people: 田中0 to 田中22 match the filter, and 鈴木23 and 鈴木24 do
				// not.
				for (int i = 0; i < 25; i++)
				{
					RegImageCond person = NewPerson("l" + i, i < 23 ? "田中" + i : "鈴木" + i, "", new List<int>(), "");
					this.RegisterWithImage(port600, person);
					this.RegisterWithImage(port450, person);
				}
				RegisteredImgCond cond = new RegisteredImgCond { name = "田中" };
				// With 23 matches, the expected names 田中20 to 田中22 imply that page index 1 is the
				// second page of 20 rows.
				string req = this.jsonUtil.CreateJsonForRegistFaceList("1", 1, cond);
				InterfaceHeader header = new InterfaceHeader();

				dynamic data = this.jsonUtil.JsonToDynamicData(this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_IMG2, port600), req, header));
				Assert.Equal("25", (string)data.data_count);
				Assert.Equal("23", (string)data.total_count);
				List<string> names = new List<string>();
				foreach (dynamic p in data.persons)
				{
					names.Add((string)p.first_name);
				}
				Assert.Equal(new[] { "田中20", "田中21", "田中22" }, names);

				// The version 450 server does not apply the name filter, so total_count is all 25.
				data = this.jsonUtil.JsonToDynamicData(this.jsonUtil.PostJson(Url(ParameterInfo.KEY2_GET_REGISTERED_IMG2, port450), req, header));
				Assert.Equal("25", (string)data.total_count);
			}
		}
	}
}
