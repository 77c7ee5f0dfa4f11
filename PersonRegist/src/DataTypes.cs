/*
 * Plain data holders for areas, categories, eye positions, saved window state, registration
 * requests and registered-person rows. Also holds the filter that decides locally whether a person
 * row matches a name, an area and an expiry limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace PersonRegist
{
	/// <summary>
	/// エリア情報
	/// </summary>
	public class SaveArea
	{
		public int s_area_id { get; set; }
		public string s_area_name { get; set; }
		public int s_area_order_no { get; set; }
		public bool s_area_regist { get; set; }
		public bool s_area_unregist { get; set; }
	}

	/// <summary>
	/// カテゴリ（状態表示欄）
	/// </summary>
	public class CategoryItem
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// 目の位置
	/// </summary>
	public class RegEye
	{
		/// <summary>
		/// The eye points are sent with a face only when this is true and the server is version 600
		/// or later.
		/// </summary>
		public bool bEyeRegist;
		public Point rightEye;
		public Point leftEye;

		/// <summary>
		/// Point is a value type, so this copies the coordinates, and later edits to src do not
		/// affect this instance.
		/// </summary>
		public void Copy(RegEye src)
		{
			this.bEyeRegist = src.bEyeRegist;
			this.rightEye = src.rightEye;
			this.leftEye = src.leftEye;
		}

		public void Clear()
		{
			this.bEyeRegist = false;
			// Resets both points to (0,0) along with the flag.
			this.rightEye = new Point();
			this.leftEye = new Point();
		}
	}

	/// <summary>
	/// 前回状態（SimplePersonRegistInfo.xml）
	/// </summary>
	public class SimplePRegInfo
	{
		public string LastSelCameraIPAddr { get; set; }
		public List<int> LastSelAreaIdList { get; set; }
		public bool LastAutoRefreshChecked { get; set; }
		public int LastCategoryID { get; set; }
		public int CameraPortNumber { get; set; }
		public bool CameraSSL { get; set; }

		public SimplePRegInfo()
		{
			// Starts empty rather than null, so callers can add or test area ids without a null
			// check.
			this.LastSelAreaIdList = new List<int>();
		}
	}

	/// <summary>
	/// 顔画像登録条件（1 人分）
	/// </summary>
	public class RegImageCond
	{
		public string rtAlarmMatchingInfoId;
		public string matching_list_id;
		public string lastName;
		public string firstName;
		public string age;
		public string sex;
		public string remarks;
		public string category;
		public List<int> areagroup;
		public string display_status;
		public string sensitivity;
		public string registrationStatus;
		public string matchingStatus;
		public object registeredImgBinary;		// BitmapImage
		public ArrayList faces;
		public string expire_date;
		public string delete_type_flg;
	}

	/// <summary>
	/// 登録顔画像（1 枚分）
	/// </summary>
	public class RegFaces
	{
		public string rtAlarmMatchingInfoId;
		public string imgId;
		public object imgBinary;				// BitmapImage（登録済みの顔は null）
		public RegEye eye = new RegEye();
	}

	/// <summary>
	/// 登録者一覧の 1 人分
	/// </summary>
	public class PersonData
	{
		public string rt_alarm_matching_info_id { get; set; }
		public string name { get; set; }
		public string remarks { get; set; }
		public string category { get; set; }
		public string expireDate { get; set; }
		public string deleteType { get; set; }
		public List<int> areagroup { get; set; }
		public bool offSelected { get; set; }
		public bool onSelected { get; set; }
		public bool isSelected { get; set; }

		// 一覧表示用
		public string expireDateText { get; set; }
		public string areaNames { get; set; }

		public PersonData()
		{
			// An empty areagroup means the person belongs to every area, which is how IsMatch
			// treats it.
			this.areagroup = new List<int>();
		}
	}

	/// <summary>
	/// 登録者の絞込み条件
	/// </summary>
	public class RegisteredImgCond
	{
		public string name = "";				// 名前（部分一致）
		public int area_id = 0;					// エリア（0: 全て）
		public string expire_date_to = "";		// 有効期限（UTC yyyy-MM-ddTHH:mm まで）

		// サーバ（V5.00 以上）と同じ絞込み規則
		public bool IsMatch(PersonData p)
		{
			// The name filter is a case-insensitive substring match, so "ABC" matches "xabcx"; a
			// person with a null name fails any non-empty filter.
			if (!string.IsNullOrEmpty(this.name) && (p.name == null || p.name.IndexOf(this.name, StringComparison.OrdinalIgnoreCase) < 0))
			{
				return false;
			}
			// エリア指定の無い人物は全エリアに登録されている
			if (this.area_id != 0 && p.areagroup.Count > 0 && !p.areagroup.Contains(this.area_id))
			{
				return false;
			}
			// Expiry is compared as an ordinal string, so both sides need the same
			// yyyy-MM-ddTHH:mm format. On the same day, T10:00 against a limit of T09:30 compares
			// greater and is excluded. A person with no expiry is excluded whenever a limit is
			// set.
			if (!string.IsNullOrEmpty(this.expire_date_to) && (string.IsNullOrEmpty(p.expireDate) || string.CompareOrdinal(p.expireDate, this.expire_date_to) > 0))
			{
				return false;
			}
			return true;
		}
	}
}
