/*
 * Holds the name, area and expiry inputs for narrowing the registered-person list, and turns them
 * into a RegisteredImgCond. GetNarrowDownCond builds the condition, which a caller can send to the
 * server. NarrowingDown_RegPerson applies the same condition locally to OrgListRegPersonItems,
 * which the caller must fill first. The search button only raises SearchClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PersonRegist
{
	/// <summary>
	/// 登録者一覧の絞込み条件（名前・エリア・有効期限）
	/// </summary>
	public partial class UCSimplePRegSearch : UserControl
	{
		// 絞込み前の登録者一覧
		public PersonData[] OrgListRegPersonItems { get; set; }

		public event EventHandler SearchClick;

		public UCSimplePRegSearch()
		{
			InitializeComponent();
			// Empty by default, so narrowing down before any list is supplied returns an empty
			// array.
			this.OrgListRegPersonItems = new PersonData[0];
		}

		public void Initialize(bool areaenable, List<SaveArea> allarea)
		{
			List<SaveArea> areas = new List<SaveArea>();
			// Id 0 stands for "all areas"; GetNarrowDownCond also sends 0 when nothing is
			// selected.
			areas.Add(new SaveArea { s_area_id = 0, s_area_name = Properties.Resources.STR_SMPREG_ALL_AREA });
			// Areas are sorted by s_area_order_no after the fixed first entry; OrderBy keeps file
			// order for equal numbers.
			areas.AddRange(allarea.OrderBy(x => x.s_area_order_no));
			this.ComboArea.ItemsSource = areas;
			this.panelArea.Visibility = areaenable ? Visibility.Visible : Visibility.Collapsed;
		}

		public void SetDayFormat(int dayType, int timeType)
		{
			this.calendorExpireDate.SetDayFormat(dayType, timeType);
		}

		public void ResetSearchFields()
		{
			this.nameTB.Text = string.Empty;
			this.ComboArea.SelectedIndex = 0;
			this.checkExpireDate.IsChecked = false;
			// Tomorrow at midnight minus one minute is 23:59 of the current day, so the default
			// limit covers all of today.
			this.calendorExpireDate.SetDateTime(DateTime.Today.AddDays(1).AddMinutes(-1));
		}

		public RegisteredImgCond GetNarrowDownCond()
		{
			RegisteredImgCond cond = new RegisteredImgCond();
			cond.name = this.nameTB.Text.Trim();
			SaveArea area = this.ComboArea.SelectedItem as SaveArea;
			cond.area_id = area == null ? 0 : area.s_area_id;
			// IsChecked is a bool?, and comparing it with true treats the indeterminate null state
			// as unchecked.
			if (this.checkExpireDate.IsChecked == true)
			{
				// The local time is sent in UTC at minute precision; for example, 23:59 local in
				// UTC+9 becomes "…T14:59" on the same day.
				cond.expire_date_to = this.calendorExpireDate.GetDateTime().ToUniversalTime().ToString("yyyy-MM-ddTHH:mm");
			}
			return cond;
		}

		// 絞込み（V5.00 より前はクライアント側で行う）
		public PersonData[] NarrowingDown_RegPerson()
		{
			RegisteredImgCond cond = this.GetNarrowDownCond();
			// Uses exactly the same condition that would be sent to a V5.00 or later server, so
			// client and server narrowing agree on the inputs.
			return this.OrgListRegPersonItems.Where(cond.IsMatch).ToArray();
		}

		private void searchButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.SearchClick != null)
			{
				this.SearchClick(this, EventArgs.Empty);
			}
		}
	}
}
