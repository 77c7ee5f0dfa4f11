/*
 * Reads the server, camera, category and area lists from PersonRegistConfig.xml in the
 * application's base directory. The file is loaded on the first access to Root and cached in a
 * static field, so later edits to the file are not seen in the same process. Each getter projects
 * the cached elements again on every call. Attributes cast to int are required and throw when
 * absent, while string casts give null and the bool? and int? casts fall back to the defaults
 * shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LibParamInfo;

namespace PersonRegist
{
	/// <summary>
	/// 実行ファイルと同じフォルダの一覧ファイル（サーバ・カメラ・カテゴリ・エリア）
	/// </summary>
	public static class XmlConfig
	{
		const string CONFIG_FILENAME = "PersonRegistConfig.xml";

		/// <summary>
		/// Stays null when loading throws, so the next access tries to load the file again.
		/// </summary>
		private static XElement root = null;

		public class ServerInfo
		{
			public string IpAddr { get; set; }
			public int Port { get; set; }
			public string EncryptionKey { get; set; }
			public bool Broker { get; set; }
		}

		// 初回のみ読み込む
		private static XElement Root
		{
			get
			{
				if (root == null)
				{
					root = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILENAME));
				}
				return root;
			}
		}

		public static List<ServerInfo> GetAllServer()
		{
			// Port is required; EncryptionKey defaults to "" and Broker to false.
			return Root.Elements("Server").Select(x => new ServerInfo
			{
				IpAddr = (string)x.Attribute("IpAddr"),
				Port = (int)x.Attribute("Port"),
				EncryptionKey = (string)x.Attribute("EncryptionKey") ?? "",
				Broker = (bool?)x.Attribute("Broker") ?? false
			}).ToList();
		}

		// Broker 指定のサーバ、無ければ先頭
		public static ServerInfo GetBrokerNode()
		{
			List<ServerInfo> list = GetAllServer();
			// With two servers where only the second has Broker="true", the second is returned;
			// with no Broker server the first is returned; with no Server elements the result is
			// null.
			return list.FirstOrDefault(s => s.Broker) ?? list.FirstOrDefault();
		}

		public static List<CameraItem> GetAllCamera()
		{
			// Channel defaults to 1, while IPAddr stays null when absent.
			return Root.Elements("Camera").Select(x => new CameraItem
			{
				CameraType = (string)x.Attribute("CameraType") ?? "",
				IPAddr = (string)x.Attribute("IPAddr"),
				Channel = (int?)x.Attribute("Channel") ?? 1,
				UserName = (string)x.Attribute("UserName") ?? "",
				Password = (string)x.Attribute("Password") ?? ""
			}).ToList();
		}

		public static SortedList<int, string> GetAllCategory()
		{
			SortedList<int, string> list = new SortedList<int, string>();
			foreach (XElement x in Root.Elements("Category"))
			{
				// ID is required, and a duplicate ID makes SortedList.Add throw; the result is
				// ordered by ID, not by file order.
				list.Add((int)x.Attribute("ID"), (string)x.Attribute("Name"));
			}
			return list;
		}

		public static List<SaveArea> GetAllArea()
		{
			// ID and OrderNo are required; Regist and Unregist default to false.
			return Root.Elements("Area").Select(x => new SaveArea
			{
				s_area_id = (int)x.Attribute("ID"),
				s_area_name = (string)x.Attribute("Name"),
				s_area_order_no = (int)x.Attribute("OrderNo"),
				s_area_regist = (bool?)x.Attribute("Regist") ?? false,
				s_area_unregist = (bool?)x.Attribute("Unregist") ?? false
			}).ToList();
		}
	}
}
