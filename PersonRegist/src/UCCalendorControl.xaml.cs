/*
 * Wraps a WinForms DateTimePicker hosted in a WPF control, exposing its value and applying the
 * format chosen by the day and time type settings.
 */
using System;
using System.Windows.Forms;

namespace PersonRegist
{
	/// <summary>
	/// 日付・時刻入力（WinForms の DateTimePicker）
	/// </summary>
	public partial class UCCalendorControl : System.Windows.Controls.UserControl
	{
		public UCCalendorControl()
		{
			InitializeComponent();
		}

		private DateTimePicker Picker
		{
			// SrhDate's child must be a DateTimePicker; every accessor here depends on this cast.
			get { return (DateTimePicker)this.SrhDate.Child; }
		}

		public void SetDayFormat(int dayType, int timeType)
		{
			this.Picker.CustomFormat = ucDateTimeContainWindow.GetDateTimeFormat(dayType, timeType);
		}

		// 範囲外の日時は ArgumentOutOfRangeException
		public void SetDateTime(DateTime dt)
		{
			this.Picker.Value = dt;
		}

		public DateTime GetDateTime()
		{
			return this.Picker.Value;
		}
	}
}
