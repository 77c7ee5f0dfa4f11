/*
 * Checks RegisteredImgCond.IsMatch against three persons, one criterion at a time, and checks that
 * XmlConfig picks the server marked Broker over an earlier one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PersonRegist.Tests
{
	public class NarrowDownTests
	{
		[Fact]
		public void ConditionMatchesNamePartAreaAndExpiryUpTo()
		{
			PersonData yamada = new PersonData { name = "山田太郎", areagroup = new List<int> { 1 }, expireDate = "2026-12-20T00:00" };
			PersonData suzuki = new PersonData { name = "鈴木", areagroup = new List<int>(), expireDate = "2099-12-31T14:59" };
			PersonData noExpiry = new PersonData { name = "田村", areagroup = new List<int> { 2 } };
			PersonData[] all = { yamada, suzuki, noExpiry };

			// An empty condition matches every person and keeps their order.
			Assert.Equal(all, all.Where(new RegisteredImgCond().IsMatch));
			// The name is matched as a part of the name, so "田" matches both names that contain it
			// and excludes the one that does not.
			Assert.Equal(new[] { yamada, noExpiry }, all.Where(new RegisteredImgCond { name = "田" }.IsMatch));
			// エリア指定の無い人物は全エリアに一致する
			Assert.Equal(new[] { suzuki, noExpiry }, all.Where(new RegisteredImgCond { area_id = 2 }.IsMatch));
			// Once an expiry limit is set, a person with a later expiry and a person with no
			// expiry date are both excluded.
			Assert.Equal(new[] { yamada }, all.Where(new RegisteredImgCond { expire_date_to = "2027-01-01T00:00" }.IsMatch));
		}

		[Fact]
		public void BrokerIsTheServerMarkedBroker()
		{
			// XmlConfig reads the file only on its first access in the process, so this file is
			// used only if nothing in the same test run loaded the configuration earlier.
			File.WriteAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PersonRegistConfig.xml"),
				"<PersonRegistConfig><Server IpAddr=\"127.0.0.1\" Port=\"8080\"/><Server IpAddr=\"127.0.0.1\" Port=\"8081\" EncryptionKey=\"k\" Broker=\"true\"/></PersonRegistConfig>");
			XmlConfig.ServerInfo broker = XmlConfig.GetBrokerNode();
			Assert.Equal(2, XmlConfig.GetAllServer().Count);
			// The second server is chosen because it is marked Broker, even though the first one
			// is listed first.
			Assert.Equal(8081, broker.Port);
			Assert.Equal("k", broker.EncryptionKey);
		}
	}
}
