/*
 * Shows one checkbox per area in display order and keeps setarealist as the chosen areas. Call
 * Initialize, then BindArea to create the boxes, then SetCheckArea or SetDefaultAreaCheck;
 * UpdateCheckStatus reads the boxes back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PersonRegist
{
	/// <summary>
	/// 登録対象エリアの選択（エリアごとのチェックボックス）
	/// </summary>
	public partial class UCSimplePRegAreaSel : UserControl
	{
		private List<SaveArea> _allarea = new List<SaveArea>();

		// チェック中のエリア
		public List<SaveArea> setarealist = new List<SaveArea>();

		public UCSimplePRegAreaSel()
		{
			InitializeComponent();
		}

		public void Initialize(bool areaenable, List<SaveArea> allarea)
		{
			this._allarea = allarea;
			// With area selection disabled the whole control is collapsed.
			this.Visibility = areaenable ? Visibility.Visible : Visibility.Collapsed;
		}

		// 登録時デフォルトのエリアをチェック
		public void SetDefaultAreaCheck()
		{
			// Areas flagged for registration are checked by default.
			this.SetCheckArea(this._allarea.Where(x => x.s_area_regist).ToList());
		}

		// エリア順にチェックボックスを作成
		public void BindArea()
		{
			this.panelArea.Children.Clear();
			foreach (SaveArea area in this._allarea.OrderBy(x => x.s_area_order_no))
			{
				CheckBox cb = new CheckBox();
				cb.Content = area.s_area_name;
				cb.Tag = area;
				cb.Margin = new Thickness(0, 2, 12, 2);
				this.panelArea.Children.Add(cb);
			}
			// Reapplies the stored selection to the new boxes, so a selection set before BindArea
			// still shows.
			this.SetCheckArea(this.setarealist);
		}

		// 指定したエリアだけをチェック
		public void SetCheckArea(List<SaveArea> list)
		{
			// Keeps the caller's list itself; boxes are matched by area id, and a box whose id is
			// not in the list is left unchecked.
			this.setarealist = list;
			foreach (CheckBox cb in this.panelArea.Children)
			{
				cb.IsChecked = list.Any(x => x.s_area_id == ((SaveArea)cb.Tag).s_area_id);
			}
		}

		// チェック状態から setarealist を作り直す
		public void UpdateCheckStatus()
		{
			// Rebuilt in display order rather than the order of the earlier list.
			this.setarealist = this.panelArea.Children.Cast<CheckBox>().Where(cb => cb.IsChecked == true).Select(cb => (SaveArea)cb.Tag).ToList();
		}
	}
}
