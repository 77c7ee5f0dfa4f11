/*
 * Loads one page of registered persons from the broker server and shows them in the list view.
 * UCListRegisteredFace_LoadPerson posts a request to the broker that XmlConfig.GetBrokerNode
 * returns. When CommonUtil.IsOverFMVer5_00 is true the request carries the condition and page;
 * otherwise it carries neither. Each returned person gets its name and remarks decrypted when a
 * key is set, its category code mapped to a name, and its expiry and area ids turned into display
 * text. The result then replaces ListItems, and getPersonListDone is raised. Initialize supplies
 * the areas that areaNames is resolved against, and SetDayFormat re-renders the expiry text of the
 * rows already shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using LibParamInfo;

namespace PersonRegist
{
	/// <summary>
	/// 登録者一覧（ブローカーから取得）
	/// </summary>
	public partial class UCSimplePRegList : UserControl
	{
		/// <summary>
		/// Starts as an empty array, so the list view has a source and SetDayFormat has something
		/// to loop over before the first load.
		/// </summary>
		private PersonData[] _listItems = new PersonData[0];
		/// <summary>
		/// Areas used to turn each person's areagroup ids into names; until Initialize sets it,
		/// every areaNames value is an empty string.
		/// </summary>
		private List<SaveArea> _allarea = new List<SaveArea>();
		/// <summary>
		/// Codes 0 and 0 give "yyyy/MM/dd HH:mm", the format used until SetDayFormat changes it.
		/// </summary>
		private string _dateFormat = ucDateTimeContainWindow.GetDateTimeFormat(0, 0);

		// サーバの全登録数
		public int regFaces = 0;
		// 条件に一致した件数
		public int TotalItemCount = 0;

		public delegate void GetPersonListDone(object sender, EventArgs e);
		// 一覧取得完了
		public event GetPersonListDone getPersonListDone;

		/// <summary>
		/// Handlers are attached straight to registerListview, so the sender they receive is the
		/// ListView, not this control.
		/// </summary>
		public event SelectionChangedEventHandler SelectionChangeEvent
		{
			add { this.registerListview.SelectionChanged += value; }
			remove { this.registerListview.SelectionChanged -= value; }
		}

		public UCSimplePRegList()
		{
			InitializeComponent();
			this.registerListview.ItemsSource = this._listItems;
		}

		public int ItemCountPerPage
		{
			get { return JsonUtil.COUNT_PER_PAGE; }
		}

		public PersonData[] ListItems
		{
			get { return this._listItems; }
			set
			{
				this._listItems = value;
				// The array does not notify the view of changes, so the view only shows new
				// contents when ItemsSource is set again with the new array.
				this.registerListview.ItemsSource = value;
			}
		}

		public void Initialize(bool areaenable, List<SaveArea> allarea)
		{
			this._allarea = allarea;
			if (!areaenable)
			{
				// The colArea field still refers to the removed column, so SetCulture can set its
				// header without checking whether it is shown.
				this.gridView.Columns.Remove(this.colArea);
			}
		}

		/// <summary>
		/// Headers are read from Properties.Resources under its current Culture, so
		/// ucDateTimeContainWindow.SetCulture must run first for them to appear in the chosen
		/// language.
		/// </summary>
		public void SetCulture(int langType)
		{
			this.colName.Header = Properties.Resources.STR_SMPREG_COL_NAME;
			this.colCategory.Header = Properties.Resources.STR_SMPREG_COL_CATEGORY;
			this.colExpireDate.Header = Properties.Resources.STR_SMPREG_COL_EXPIRE;
			this.colRemarks.Header = Properties.Resources.STR_SMPREG_COL_REMARKS;
			this.colArea.Header = Properties.Resources.STR_SMPREG_COL_AREA;
		}

		public void SetDayFormat(int dayType, int timeType)
		{
			this._dateFormat = ucDateTimeContainWindow.GetDateTimeFormat(dayType, timeType);
			foreach (PersonData p in this._listItems)
			{
				p.expireDateText = this.FormatExpireDate(p.expireDate);
			}
			// expireDateText was changed on existing objects rather than by replacing the array,
			// so Refresh is needed to redraw the rows with the new text.
			this.registerListview.Items.Refresh();
		}

		// 登録者一覧を取得する（V5.00 以上は条件とページ指定、それより前は全件）
		public void UCListRegisteredFace_LoadPerson(RegisteredImgCond cond, int page)
		{
			// These defaults are what gets published when the request fails: an empty list and
			// both counts zero, and the done event still fires.
			List<PersonData> list = new List<PersonData>();
			int dataCount = 0;
			int totalCount = 0;
			try
			{
				JsonUtil jsonUtil = new JsonUtil();
				InterfaceHeader header = new InterfaceHeader();
				XmlConfig.ServerInfo broker = XmlConfig.GetBrokerNode();
				// Servers older than V5.00 receive no condition and page 0, so they return every
				// person; UCSimplePRegSearch.NarrowingDown_RegPerson then filters on the client.
				string reqJson = CommonUtil.IsOverFMVer5_00() ? jsonUtil.CreateJsonForRegistFaceList("1", page, cond) : jsonUtil.CreateJsonForRegistFaceList("1", 0);
				string ret = jsonUtil.PostJson(CommonUtil.GetInterfaceUrl(ParameterInfo.KEY2_GET_REGISTERED_IMG2, broker.IpAddr, broker.Port), reqJson, header);
				// Only the first X-Status value is checked; any other status is logged, and the
				// list stays empty.
				if (FaceMatchingConst.RES_OK == header.XStatus[0])
				{
					dynamic data = jsonUtil.JsonToDynamicData(ret);
					// When the derived key is null or empty, name and remarks are used exactly as
					// received.
					string ekey = jsonUtil.createEncryptKey(broker.EncryptionKey);
					dataCount = CommonUtil.GetInt((string)data.data_count, 0);
					totalCount = CommonUtil.GetInt((string)data.total_count, 0);
					foreach (dynamic p in data.persons)
					{
						PersonData pd = new PersonData();
						pd.rt_alarm_matching_info_id = (string)p.rt_alarm_matching_info_id;
						pd.name = (string)p.first_name;
						pd.remarks = (string)p.remarks;
						// 暗号化項目の復号
						if (!string.IsNullOrEmpty(ekey))
						{
							// Null or empty fields are left as they are and never passed to
							// Decrypt.
							pd.name = string.IsNullOrEmpty(pd.name) ? pd.name : CryptgraphyAES.Decrypt(pd.name, ekey);
							pd.remarks = string.IsNullOrEmpty(pd.remarks) ? pd.remarks : CryptgraphyAES.Decrypt(pd.remarks, ekey);
						}
						string category;
						// A code that is missing from CategoryList, or that does not parse (GetInt
						// then gives 0, which must also be in the list), shows as an empty
						// category.
						pd.category = CommonUtil.CategoryList.TryGetValue(CommonUtil.GetInt((string)p.category, 0), out category) ? category : "";
						pd.expireDate = (string)p.expire_date;
						pd.deleteType = (string)p.delete_type_flg;
						// When the person has no areagroup, pd.areagroup keeps whatever PersonData
						// starts it with.
						if (p.areagroup != null)
						{
							foreach (object id in p.areagroup)
							{
								pd.areagroup.Add(Convert.ToInt32(id));
							}
						}
						pd.expireDateText = this.FormatExpireDate(pd.expireDate);
						// Names follow the order of _allarea, not of areagroup, and ids that are
						// not in _allarea are dropped; for example, areagroup {2, 1} with _allarea
						// [1 "A", 2 "B"] gives "A, B".
						pd.areaNames = string.Join(", ", this._allarea.Where(a => pd.areagroup.Contains(a.s_area_id)).Select(a => a.s_area_name));
						list.Add(pd);
					}
				}
				else
				{
					CommonUtil.Log("MainAp", CommonUtil.Level.Error, "UCListRegisteredFace_LoadPerson : " + header.XStatus[0]);
				}
			}
			catch (Exception ex)
			{
				// The counts are read before the loop, so an exception in the middle of the
				// persons loop still publishes those counts together with the persons added so
				// far.
				ExceptionAfterProc.AfterProc(ex);
			}
			// Runs after both success and failure, so the view and the counts are always replaced.
			this.ListItems = list.ToArray();
			this.regFaces = dataCount;
			this.TotalItemCount = totalCount;
			// Raised only after ListItems, regFaces and TotalItemCount are set, so handlers read
			// the new values.
			if (this.getPersonListDone != null)
			{
				this.getPersonListDone(this, EventArgs.Empty);
			}
		}

		// UTC の有効期限を表示フォーマットの現地時刻にする
		private string FormatExpireDate(string expireDate)
		{
			DateTime dt;
			// AssumeUniversal without AdjustToUniversal yields local time: in UTC+9,
			// "2026-12-20T00:00" becomes "2026/12/20 09:00" with the default format. A null or
			// unparsable value gives "".
			if (!DateTime.TryParse(expireDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
			{
				return "";
			}
			return dt.ToString(this._dateFormat);
		}
	}
}
