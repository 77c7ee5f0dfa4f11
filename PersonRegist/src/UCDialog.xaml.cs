/*
 * Modal message dialog whose lines are stacked text blocks, with an optional warning icon and
 * cancel button.
 */
using System.Windows;
using System.Windows.Controls;

namespace PersonRegist
{
	/// <summary>
	/// メッセージダイアログ
	/// </summary>
	public partial class UCDialog : Window
	{
		// OK ボタンで閉じたとき true
		public bool opeOKClick = false;

		public UCDialog()
		{
			InitializeComponent();
		}

		// 注意アイコンの表示・非表示
		public void ExcIconVisibility(Visibility visibility)
		{
			this.excIcon.Visibility = visibility;
		}

		public void AddMessage(string message, bool showCancel)
		{
			this.panelMessage.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(0, 2, 0, 2) });
			// Each call appends one line, but cancel visibility is set again on every call, so the
			// last call decides it.
			this.cancelButton.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Stays false when the dialog is closed any other way, which callers read as cancel.
			this.opeOKClick = true;
			this.Close();
		}
	}
}
