/*
 * Reads the broker address and stores its server version before any window exists. It then opens
 * the registration window, enabling area selection only when at least one area is configured, and
 * applies the language and date format settings.
 */
using System.Collections.Generic;
using System.Windows;

namespace PersonRegist
{
	/// <summary>
	/// 起動処理
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// ブローカーのバージョン
			XmlConfig.ServerInfo broker = XmlConfig.GetBrokerNode();
			CommonUtil.FMUnitVersion = CommonUtil.GetServerVersion(broker.IpAddr, broker.Port);

			List<SaveArea> areas = XmlConfig.GetAllArea();
			UCSimplePersonRegist win = new UCSimplePersonRegist(areas.Count > 0, areas);
			win.SetCulture(CommonUtil.GetAsInt("LangType"));
			win.SetDayFormat(CommonUtil.GetAsInt("DayType"), CommonUtil.GetAsInt("TimeType"));
			this.MainWindow = win;
			win.Show();
		}
	}
}
