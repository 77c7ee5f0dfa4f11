/*
 * Keeps a current and a total page, shows them as "current / total", and enables previous and next
 * only where such a page exists. Only the button clicks raise CurrentPageChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PersonRegist
{
	public class PageNavigatorChangePageEventArgs : EventArgs
	{
		public int NewCurrentPage { get; set; }
	}

	/// <summary>
	/// ページ切替（前へ・次へ、「現在 / 全体」）
	/// </summary>
	public partial class UCPageNavigator : UserControl
	{
		private int totalPage = 0;

		// 現在のページ（1〜、0: なし）
		public int CurrentPage { get; private set; }

		// 前へ・次へボタンでページが変わったとき
		public event EventHandler<PageNavigatorChangePageEventArgs> CurrentPageChanged;

		public UCPageNavigator()
		{
			InitializeComponent();
			// Shows "0 / 0" with both buttons disabled until a total is set.
			this.UpdateDisplay();
		}

		public void SetCurrentPage(int page)
		{
			// No clamping here, so callers must pass a page within range.
			this.CurrentPage = page;
			this.UpdateDisplay();
		}

		// 全体ページ数を設定し、現在ページを 1〜全体に収める（全体 0 なら 0）
		public void SetTotalPage(int total, int current)
		{
			this.totalPage = total;
			// With total 3, current 5 gives 3 and current 0 gives 1; total 0 gives 0.
			this.CurrentPage = total <= 0 ? 0 : Math.Min(Math.Max(current, 1), total);
			this.UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			this.txtPage.Text = this.CurrentPage + " / " + this.totalPage;
			this.prevButton.IsEnabled = this.CurrentPage > 1;
			this.nextButton.IsEnabled = this.CurrentPage < this.totalPage;
		}

		private void ChangePage(int page)
		{
			// The display updates before the event fires, so handlers see the new page already
			// applied.
			this.SetCurrentPage(page);
			if (this.CurrentPageChanged != null)
			{
				this.CurrentPageChanged(this, new PageNavigatorChangePageEventArgs { NewCurrentPage = page });
			}
		}

		private void prevButton_Click(object sender, RoutedEventArgs e)
		{
			this.ChangePage(this.CurrentPage - 1);
		}

		private void nextButton_Click(object sender, RoutedEventArgs e)
		{
			this.ChangePage(this.CurrentPage + 1);
		}
	}
}
