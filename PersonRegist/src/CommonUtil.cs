/*
 * Shared helpers that read app settings, append to per-name log files, ask the broker for its
 * version and show the modal message dialog. FMUnitVersion is set at startup and read by the
 * version checks. The exception helper logs every exception it gets but shows a dialog only for
 * FaceMatchingException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows;
using LibParamInfo;

namespace PersonRegist
{
	/// <summary>
	/// 設定値・ログ・サーバ情報・ダイアログ表示の共通処理
	/// </summary>
	public static class CommonUtil
	{
		public enum Level
		{
			Debug,
			Error,
		}

		/// <summary>
		/// Serialises appends from different threads so that lines from concurrent Log calls in
		/// this process do not interleave.
		/// </summary>
		private static readonly object logLock = new object();
		private static SortedList<int, string> categoryList = null;

		// 接続中サーバのバージョン（例: 600 = V6.00）
		public static int FMUnitVersion = 0;

		// カメラ一覧
		public static class LibInfo
		{
			public static List<CameraItem> camList
			{
				get { return XmlConfig.GetAllCamera(); }
			}
		}

		// カテゴリ一覧（ID → 名称）
		public static SortedList<int, string> CategoryList
		{
			get
			{
				if (categoryList == null)
				{
					// Loaded on first access and cached for the rest of the run, so later changes
					// to the category configuration are not picked up.
					categoryList = XmlConfig.GetAllCategory();
				}
				return categoryList;
			}
		}

		/// <summary>
		/// Appends one line to name.log beside the executable: a timestamp with milliseconds, the
		/// level in brackets, then the text; any I/O failure is swallowed so logging never throws
		/// to the caller.
		/// </summary>
		public static void Log(string name, Level level, string text)
		{
			try
			{
				string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log");
				lock (logLock)
				{
					File.AppendAllText(fname, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
				}
			}
			catch
			{
			}
		}

		public static int GetAsInt(string key)
		{
			// A missing key gives null, which TryParse rejects, so absent or non-numeric settings
			// read as 0.
			return GetInt(ConfigurationManager.AppSettings[key], 0);
		}

		public static double GetAsDouble(string key)
		{
			double val;
			// Parsed with the invariant culture, so a setting of 1.5 reads as 1.5 whatever the OS
			// decimal separator; a failed parse gives 0.
			return double.TryParse(ConfigurationManager.AppSettings[key], NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : 0;
		}

		public static int GetInt(string text, int defaultValue)
		{
			int val;
			return int.TryParse(text, out val) ? val : defaultValue;
		}

		// 最大登録件数
		public static string MaxRegist()
		{
			return ConfigurationManager.AppSettings["MaxRegist"];
		}

		// V5.00 以上か
		public static bool IsOverFMVer5_00()
		{
			// With FMUnitVersion 600 this is true; until GetServerVersion succeeds the value stays
			// 0 and this is false.
			return FMUnitVersion >= 500;
		}

		// サーババージョン取得（取得できない場合は 0）
		public static int GetServerVersion(string ip, int port)
		{
			try
			{
				JsonUtil jsonUtil = new JsonUtil();
				InterfaceHeader header = new InterfaceHeader();
				string ret = jsonUtil.PostJson(GetInterfaceUrl(ParameterInfo.KEY2_GET_SERVER_VERSION, ip, port), "{}", header);
				// PostJson sets XStatus on both success and failure, so index 0 exists here; any
				// status other than OK gives version 0.
				if (FaceMatchingConst.RES_OK != header.XStatus[0])
				{
					return 0;
				}
				dynamic data = jsonUtil.JsonToDynamicData(ret);
				// The version field arrives as a string such as "600" and becomes 600; an
				// unparsable value gives 0.
				return GetInt((string)data.version, 0);
			}
			catch (Exception ex)
			{
				Log("MainAp", Level.Error, "GetServerVersion : " + ex.Message);
				return 0;
			}
		}

		public static string GetInterfaceUrl(string key, string ip, int port)
		{
			return "http://" + ip + ":" + port + "/" + key;
		}

		public static void ShowErrorDialog(string text, string detail, string buttonText, Window owner)
		{
			// The error variant shows the warning icon; ShowOKDialog collapses it.
			ShowDialog(text, detail, buttonText, owner, Visibility.Visible);
		}

		public static void ShowErrorDialog(ErrResult err, Window owner)
		{
			ShowErrorDialog(err.Message, err.Detail, Properties.Resources.STR_SMREG_BTN_TEXT_OK, owner);
		}

		public static void ShowOKDialog(string text, string detail, string buttonText, Window owner)
		{
			ShowDialog(text, detail, buttonText, owner, Visibility.Collapsed);
		}

		private static void ShowDialog(string text, string detail, string buttonText, Window owner, Visibility icon)
		{
			UCDialog ud = new UCDialog();
			ud.ExcIconVisibility(icon);
			ud.AddMessage(text, false);
			// The detail line is added only when non-empty, so a disconnect error with empty
			// Detail shows a single line.
			if (!string.IsNullOrEmpty(detail))
			{
				ud.AddMessage(detail, false);
			}
			ud.okButton.Content = buttonText;
			ud.Owner = owner;
			// Blocks until the dialog closes; with a null owner it is not tied to any window.
			ud.ShowDialog();
		}
	}

	/// <summary>
	/// 例外発生後の共通処理
	/// </summary>
	public static class ExceptionAfterProc
	{
		public static void AfterProc(Exception ex)
		{
			CommonUtil.Log("MainAp", CommonUtil.Level.Error, ex.ToString());
			// Every exception is logged in full, but only a FaceMatchingException reaches the
			// user, with its message as the detail line.
			if (ex is FaceMatchingException)
			{
				CommonUtil.ShowErrorDialog(Properties.Resources.STR_ERR_EXCEPTION, ex.Message, Properties.Resources.STR_SMREG_BTN_TEXT_OK, null);
			}
		}
	}

	public class FaceMatchingException : Exception
	{
		/// <summary>
		/// Takes over the inner exception's message; a null inner throws NullReferenceException
		/// before the base constructor runs.
		/// </summary>
		public FaceMatchingException(Exception inner)
			: base(inner.Message, inner)
		{
		}
	}
}
