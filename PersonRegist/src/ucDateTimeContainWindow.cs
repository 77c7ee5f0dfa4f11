/*
 * Base window that remembers the chosen language and date and time format codes. SetCulture
 * changes Properties.Resources.Culture, which is static, so every resource string read afterwards
 * anywhere uses that language. GetDateTimeFormat maps the two format codes to a .NET format
 * string; the list control uses it for expiry dates.
 */
using System.Globalization;
using System.Windows;

namespace PersonRegist
{
	/// <summary>
	/// 言語と日付・時刻フォーマットを持つウィンドウの基底クラス
	/// </summary>
	public class ucDateTimeContainWindow : Window
	{
		public int LangType { get; set; }
		public int DayType { get; private set; }
		public int TimeType { get; private set; }

		// 0: 日本語、1: 英語
		public void SetCulture(int langType)
		{
			this.LangType = langType;
			// Every langType other than 1 selects Japanese.
			Properties.Resources.Culture = new CultureInfo(langType == 1 ? "en-US" : "ja-JP");
		}

		public void SetDayFormat(int dayType, int timeType)
		{
			this.DayType = dayType;
			this.TimeType = timeType;
		}

		// 日付種別 0: yyyy/MM/dd、1: MM/dd/yyyy、2: dd/MM/yyyy、時刻種別 0: HH:mm、1: hh:mm tt
		public static string GetDateTimeFormat(int dayType, int timeType)
		{
			// Unknown codes fall back to code 0; for example, (1, 1) gives "MM/dd/yyyy hh:mm tt",
			// and (5, 7) gives "yyyy/MM/dd HH:mm".
			string day = dayType == 1 ? "MM/dd/yyyy" : dayType == 2 ? "dd/MM/yyyy" : "yyyy/MM/dd";
			string time = timeType == 1 ? "hh:mm tt" : "HH:mm";
			return day + " " + time;
		}
	}
}
