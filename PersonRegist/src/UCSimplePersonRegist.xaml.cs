/*
 * Lets the user register a person's face from a still taken from a live camera, or update a person
 * who is already registered, on every configured server. The user picks a camera and its video
 * starts. A snapshot is saved to a temporary JPEG, faces are detected in it, and each face is
 * cropped into a square thumbnail held in parallel per-slot arrays (images, borders, face boxes,
 * eye data). Choosing a thumbnail sets up a new registration; choosing a row in the
 * registered-person list, which exists only when the search feature is configured, loads that
 * person for an update, and pictureListIndex decides which path the add button takes.
 * DispEnableControl turns each operation state into button and field enablement. The last camera,
 * port, SSL, areas, category and refresh choice are written to an XML file beside the executable
 * on close and read back on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Lib_CFaceDetect;
using LibParamInfo;
using ParameterInfo = LibParamInfo.ParameterInfo;

namespace PersonRegist
{
	/// <summary>
	/// UCSimplePersonRegist.xaml の相互作用ロジック
	/// </summary>
	public partial class UCSimplePersonRegist : ucDateTimeContainWindow
	{
		/// <summary>
		/// Minimum number of thumbnail slots; when fewer faces are found, the strip is padded with
		/// empty placeholders up to this count.
		/// </summary>
		const int		MinPictureNum		= 5;		// 最小検出顔表示数

		// 検出顔リストと検出顔エリアサイズは同じサイズ
		const int		FACE_LIST_SIZE		= 88;
		/// <summary>
		/// Length of the result buffer handed to the detector, which limits how many faces one
		/// snapshot can return.
		/// </summary>
		const int		MCT_MAX_DETECT_NUM	= 256;		// 1 枚の画像から検出する顔の最大数
		/// <summary>
		/// Longest side, in pixels, at which a cropped face is decoded; larger crops are scaled
		/// down to it and the face box is scaled with them.
		/// </summary>
		const int		MCT_MAX_SIZE		= 480;		// 検出画像サイズ最大値

		const float		FACE_SCALE			= 2f;		// 検出枠表示時のスケール

		// 一時保存用
		const string	TEMP_SNAP_FILENAME = "tempsnapshot.jpg";
		// 保存ファイル名
		const string	SAVE_INFO_FILENAME = "SimplePersonRegistInfo.xml";

		/// <summary>
		/// images, borders and detectFacePoses are parallel per-slot arrays rebuilt by
		/// setRegistFaceImage, so slot i of each matches list item i; InitFaceRect sets all three
		/// to null.
		/// </summary>
		private ImageSource[]	images			= null;
		private Border[]		borders			= null;
		private Rect[]			detectFacePoses	= null;
		/// <summary>
		/// Number of faces the detector reported for the last snapshot; ExecSnapShot treats zero as
		/// "no face found".
		/// </summary>
		private int				dataCnt			= 0;
		/// <summary>
		/// Selected thumbnail slot, or -1 for none; addButton_Click registers a new person when it
		/// is 0 or more and otherwise updates the person selected in the list.
		/// </summary>
		private int				pictureListIndex = -1;

		// カメラ一覧
		ObservableCollection<CameraItem>		CameraList	= new ObservableCollection<CameraItem>();

		/// <summary>
		/// Maximum registration count as text, used as the denominator of the count label.
		/// </summary>
		string              resCount = null;
		/// <summary>
		/// Eye data per slot, parallel to images; filled by automatic detection and replaced by the
		/// evaluation dialog's result when that dialog is shown.
		/// </summary>
		RegEye[]			eye		 = null;

		/// <summary>
		/// Area flag and full area list handed in by the caller; _allarea is the lookup used to
		/// rebuild SaveArea entries from stored area ids.
		/// </summary>
		bool				_areaenable;
		List<SaveArea>		_allarea;

		/// <summary>
		/// One-shot timer that is reused first for the deferred list load and then for the
		/// follow-up copy; each new timer replaces the reference.
		/// </summary>
		private DispatcherTimer timer1;

		/// <summary>
		/// Per-face key of the most recent new registration, set by NewRegistration and readable by
		/// the owner of this window.
		/// </summary>
		public string				newRtAlarmMatchingInfoId = null;


		/// <summary>
		/// Chooses the layout from configuration, then fills the camera, thumbnail, area and
		/// category controls. pictureList must be assigned before InitFaceRect, because every
		/// thumbnail method works on whichever ListBox that field points to.
		/// </summary>
		public UCSimplePersonRegist(bool areaenable, List<SaveArea> allarea)
		{
			InitializeComponent();

			// In the designer the constructor stops here, before any configuration or service is
			// read.
			if (DesignerProperties.GetIsInDesignMode(this) == true)
			{
				return;
			}
			CommonUtil.Log("MainAp", CommonUtil.Level.Debug, "UCSimplePersonRegist START");
			// The wait cursor is cleared at the end even after an exception, because the catch
			// below handles the error and lets the constructor finish.
			Mouse.OverrideCursor = Cursors.Wait;

			try
			{
				// 簡易登録検索機能の有無
				int searchFuncF = CommonUtil.GetAsInt("SimpleRegistSeach");
				// Any positive setting turns the search feature on; zero or a negative value
				// leaves it off.
				if (searchFuncF > 0)
				{
					// 検索する
					fSearchFunction = true;
				}
				// 検索処理対応
				if (fSearchFunction)
				{
					panelSearch.Visibility = System.Windows.Visibility.Visible;

					gridPicList1.Visibility = System.Windows.Visibility.Visible;
					gridPicList2.Visibility = System.Windows.Visibility.Collapsed;

					clearButton.Visibility = System.Windows.Visibility.Visible;

					// With search on, the first list is used and the clear button is shown;
					// without search, the second list is used and the clear button is hidden.
					pictureList = pictureList1;
				}
				else
				{
					panelSearch.Visibility = System.Windows.Visibility.Collapsed;

					gridPicList1.Visibility = System.Windows.Visibility.Collapsed;
					gridPicList2.Visibility = System.Windows.Visibility.Visible;

					clearButton.Visibility = System.Windows.Visibility.Hidden;

					pictureList = pictureList2;
				}

				// 最大登録件数取得
				this.resCount = CommonUtil.MaxRegist();

				_areaenable = areaenable;
				_allarea = allarea;

				// The three child controls receive the area settings before SetDefaultAreaCheck
				// and InitArea below work on ucAreaSel.
				ucSearchCond.Initialize(_areaenable, _allarea);
				uCRegistFaceSelectList1.Initialize(_areaenable, _allarea);
				ucAreaSel.Initialize(_areaenable, _allarea);

				// カメラ一覧作成
				InitCameraCombo();

				// 登録枠作成
				InitFaceRect();

				// エリア指定部分のデフォルトチェック
				SetDefaultAreaCheck();

				// エリア順にソートしてバインド
				InitArea();

				// 状態表示欄用カテゴリコンボ初期化
				InitCategory();

				// 入力欄初期化
				ResetInputFields();

				// 検索欄初期化
				ResetSearchFields();

				// ボタン制御
				DispEnableControl(E_OPERATION.WAKEUP);
			}
			catch (Exception ex)
			{
				// Errors are logged and passed to the common handler, and the window still opens
				// with whatever was set up before the failure.
				CommonUtil.Log("MainAp", CommonUtil.Level.Debug, "UCSimplePersonRegist Exception : Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
				ExceptionAfterProc.AfterProc(ex);
			}
			Mouse.OverrideCursor = null;
			CommonUtil.Log("MainAp", CommonUtil.Level.Debug, "UCSimplePersonRegist END");
		}

		/// <summary>
		/// Declared with new, so it hides the base method: only calls made through this type also
		/// update the person list.
		/// </summary>
		public new void SetCulture(int langType)
		{
			base.SetCulture(langType);
			this.uCRegistFaceSelectList1.SetCulture(langType);
		}

		/// <summary>
		/// Hides the base method in the same way as SetCulture and also passes the format on to the
		/// expiry calendar, the person list and the search conditions.
		/// </summary>
		public new void SetDayFormat(int dayType, int timeType)
		{
			base.SetDayFormat(dayType, timeType);

			// カレンダー表示対応
			this.calendorExpireDate.SetDayFormat(dayType, timeType);

			// 登録者一覧の日付・時刻フォーマット
			this.uCRegistFaceSelectList1.SetDayFormat(dayType, timeType);

			// 検索条件の日付・時刻フォーマット
			this.ucSearchCond.SetDayFormat(dayType, timeType);
		}


		// 検索機能の有無
		private bool fSearchFunction = false;		// 検索対象 or 検索対象外

		/// <summary>
		/// Thumbnail ListBox in use; this is one of two lists in the layout, chosen in the
		/// constructor by the search setting.
		/// </summary>
		private System.Windows.Controls.ListBox pictureList = null;

		// 入力状況表示用カテゴリ（状態表示欄カテゴリ）
		ObservableCollection<CategoryItem> CategoryList = new ObservableCollection<CategoryItem>();

		/// <summary>
		/// Port and SSL last applied to the video connection; the textbox and checkbox can differ
		/// from these until the apply button is pressed.
		/// </summary>
		int _lastCamPort = 80;
		bool _lastCamSSL = false;

		private bool _fDispControlByCode = false;
		/// <summary>
		/// Sets control enablement for one operation state. Each case changes only the controls it
		/// names and leaves the others as they are, so the final screen state depends on the
		/// sequence of states that came before. Nothing changes while _fDispControlByCode is true.
		/// </summary>
		private void DispEnableControl(E_OPERATION ope)
		{
			if (_fDispControlByCode) return;

			switch (ope)
			{
				case E_OPERATION.WAKEUP:
					ComboCameraSel.IsEnabled = true;
					snapShotButton.IsEnabled = false;
					addButton.IsEnabled = false;
					EnableInputFields(false); // 入力欄無効化
					break;

				// While a connection is starting, camera choice and snapshot are locked;
				// VIDEO_STARTED or VIDEO_FAILED unlocks the combo again.
				case E_OPERATION.CAMERA_SEL:
					ComboCameraSel.IsEnabled = false;
					snapShotButton.IsEnabled = false;
					break;
				case E_OPERATION.VIDEO_STARTED:
					ComboCameraSel.IsEnabled = true;
					snapShotButton.IsEnabled = true;
					break;
				case E_OPERATION.VIDEO_FAILED:
					ComboCameraSel.IsEnabled = true;
					snapShotButton.IsEnabled = false;
					break;

				case E_OPERATION.CLEARED:
					addButton.IsEnabled = false;
					EnableInputFields(false); // 入力欄無効化
					break;
				// Snapshot stays disabled during capture until SNAPFACE_DETECTED or
				// SNAPFACE_NOT_DETECTED re-enables it.
				case E_OPERATION.SNAPSHOT_EXECUTING:
					snapShotButton.IsEnabled = false;
					EnableInputFields(false); // 入力欄無効化
					break;
				case E_OPERATION.SNAPFACE_NOT_DETECTED: // 失敗時
					addButton.IsEnabled = false;
					snapShotButton.IsEnabled = true;
					break;
				case E_OPERATION.SNAPFACE_DETECTED: // 成功時
					snapShotButton.IsEnabled = true;
					break;
				case E_OPERATION.SNAPFACE_SELECTED: //人物画像選択時
					addButton.IsEnabled = true;
					EnableInputFields(true); // 入力欄有効化
					break;
				case E_OPERATION.SNAPFACE_NOT_SELECTED: //人物画像未選択時
					addButton.IsEnabled = false;
					EnableInputFields(false); // 入力欄無効化
					break;
				case E_OPERATION.LIST_SELECTED: //登録済み人物選択時
					addButton.IsEnabled = true;
					EnableInputFields(true); // 入力欄有効化
					break;
				case E_OPERATION.LIST_NOT_SELECTED: //登録済み人物未選択時
					addButton.IsEnabled = false;
					EnableInputFields(false); // 入力欄無効化
					break;
				// Add is disabled while a registration runs; every exit from addButton_Click goes
				// through REG_OK, REG_NG or REG_CANCEL, which turn it back on.
				case E_OPERATION.REG_START:
					addButton.IsEnabled = false;
					break;
				case E_OPERATION.REG_OK:
					addButton.IsEnabled = true;
					break;
				case E_OPERATION.REG_NG:
					addButton.IsEnabled = true;
					break;
				case E_OPERATION.REG_CANCEL:
					addButton.IsEnabled = true;
					break;
				case E_OPERATION.CLOSE:
					ComboCameraSel.IsEnabled = false;
					break;
			}
		}

		/// <summary>
		/// Restores the default name, the expiry checkbox (taken from configuration), the calendar
		/// date, the "delete" expiry type and empty remarks.
		/// </summary>
		private void ResetInputFields()
		{
			firstNameTB.Text = Properties.Resources.STR_SMPREG_DEFAULT_FIRSTNAME;
			int hour = CommonUtil.GetAsInt("VaridityPeriodHours");
			// A validity period of zero or less starts with no expiry. The calendar still gets a
			// date from UpdateVaridityPeriodHours.
			if (hour <= 0)
			{
				checkboxExpireDate.IsChecked = false;
			}
			else
			{
				checkboxExpireDate.IsChecked = true;
			}
			UpdateVaridityPeriodHours();
			radioDeleteTypeDelete.IsChecked = true;
			remarksTB.Text = string.Empty;

		}


		/// <summary>
		/// Sets the calendar to the current time plus the configured number of hours, cut to the
		/// whole minute; a setting of zero is treated as one hour. Example: at 10:17:42 with 24
		/// hours the calendar shows the next day at 10:17:00.
		/// </summary>
		private void UpdateVaridityPeriodHours()
		{
			int hour = CommonUtil.GetAsInt("VaridityPeriodHours");
			if (hour == 0)
			{
				hour = 1;
			}
			DateTime dt = DateTime.Now.AddHours(hour);
			// Formatting to the minute and parsing back drops the seconds and milliseconds.
			dt = DateTime.Parse(dt.ToString("yyyy/MM/dd HH:mm") + ":00");
			this.calendorExpireDate.SetDateTime(dt);
		}


		/// <summary>
		/// Only the search panel has conditions to reset; without the search feature nothing
		/// happens.
		/// </summary>
		private void ResetSearchFields()
		{
			if (fSearchFunction)
			{
				// 検索条件リセット
				this.ucSearchCond.ResetSearchFields();
			}
		}

		/// <summary>
		/// Name, remarks, category, area and clear buttons follow isenabled directly. The calendar
		/// and the two delete-type radios are enabled only when isenabled is true and the expiry
		/// checkbox is checked; otherwise they are always disabled.
		/// </summary>
		private void EnableInputFields(bool isenabled)
		{
			firstNameTB.IsEnabled = isenabled;
			checkboxExpireDate.IsEnabled = isenabled;

			if (checkboxExpireDate.IsChecked == true)
			{
				this.calendorExpireDate.IsEnabled = isenabled;

				radioDeleteTypeDisable.IsEnabled = isenabled;
				radioDeleteTypeDelete.IsEnabled = isenabled;
			}
			else
			{
				this.calendorExpireDate.IsEnabled = false;

				radioDeleteTypeDisable.IsEnabled = false;
				radioDeleteTypeDelete.IsEnabled = false;
			}
			remarksTB.IsEnabled = isenabled;
			this.ComboCategory.IsEnabled = isenabled;
			
			ucAreaSel.IsEnabled = isenabled;
			clearNameButton.IsEnabled = isenabled;
			clearRemarksButton.IsEnabled = isenabled;
		}

		/// <summary>
		/// Rebuilds the camera list from the configured cameras, keeping only those whose type
		/// begins with a fixed prefix (case-insensitive). The combo is bound to this collection, so
		/// combo indices match positions in CameraList.
		/// </summary>
		private void InitCameraCombo()
		{
			CameraList.Clear();

			// カメラ種別が panasonic で始まるカメラのみ一覧に追加する
			foreach (LibParamInfo.CameraItem cam in CommonUtil.LibInfo.camList)
			{
				if (cam.CameraType.StartsWith("panasonic",StringComparison.OrdinalIgnoreCase))
				{
					CameraList.Add(cam);
				}
			}

			// 選択リスト表示
			ComboCameraSel.ItemsSource = CameraList;
		}

		/// <summary>
		/// Resets the strip to MinPictureNum grey placeholders and drops the per-slot arrays. The
		/// selection handler is detached here and only re-attached after a successful snapshot, so
		/// placeholders cannot be selected. pictureListIndex is not reset here; callers clear it
		/// first through ClearPictureListSelection.
		/// </summary>
		private void InitFaceRect()
		{
			pictureList.SelectionChanged -= pictureList_SelectionChanged;
			pictureList.Items.Clear();
			for (int i = 0; i < MinPictureNum; i++)
			{
				Border border = new Border();
				border.Height = FACE_LIST_SIZE;
				border.Width = FACE_LIST_SIZE;
				border.Background = new SolidColorBrush(Color.FromArgb(255, 70, 70, 70));
				border.BorderBrush = Brushes.White;
				border.BorderThickness = new Thickness(1);
				border.Padding = new Thickness(1);
				pictureList.Items.Add(border);
			}
			ScrollViewer.SetHorizontalScrollBarVisibility(pictureList, ScrollBarVisibility.Hidden);

			images = null;
			borders = null;
			detectFacePoses = null;

			eye = null;
		}

		private void SetDefaultAreaCheck()
		{
			ucAreaSel.SetDefaultAreaCheck();
		}

		private void InitArea()
		{
			this.ucAreaSel.BindArea();
		}

		/// <summary>
		/// The "-" entry with ID 0 always comes first, followed by the configured categories in key
		/// order. Any exception is ignored and leaves the combo as filled so far.
		/// </summary>
		private void InitCategory()
		{
			try
			{
				CategoryList.Clear();

				CategoryList.Add( new CategoryItem { ID = 0, Name = "-"});

				SortedList<int, string> sl = CommonUtil.CategoryList;
				foreach (KeyValuePair<int, string> c in sl)
				{
					CategoryList.Add(new CategoryItem { ID = c.Key, Name = c.Value });
				}

				this.ComboCategory.ItemsSource = CategoryList;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Restores the previous session from the XML file, or applies defaults when it cannot be
		/// read, then schedules the person-list load when search is on. Any exception is ignored,
		/// so a partial restore keeps whatever was set before the failure.
		/// </summary>
		private void ucDateTimeContainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// 前回状態ロード
				SimplePRegInfo info = ReadXMLInfo();
				if (info != null)
				{
					// 前回値設定

					// カメラ設定復帰
					if (info.CameraPortNumber == 0 && info.CameraSSL == false)
					{	// ポート番号、SSLの初期値が無い場合

						// ポート指定無し＆証明書エラー対応有りはSSLオン
						int	fCertificateConfirmation = CommonUtil.GetAsInt("CertificateConfirmation");
						// A saved port of 0 with SSL off means no port was stored. A
						// CertificateConfirmation value of 1 then selects 443 with SSL; any other
						// value selects 80 without SSL.
						if (fCertificateConfirmation == 1)
						{
							_lastCamPort = 443;
							_lastCamSSL = true;
						}
						else
						{
							_lastCamPort = 80;
							_lastCamSSL = false;
						}
					}
					else
					{
						// A saved port of 0 with SSL on falls back to 80 and keeps SSL on.
						_lastCamPort = info.CameraPortNumber == 0 ? 80 : info.CameraPortNumber;
						_lastCamSSL = info.CameraSSL;
					}
					SetupPortSSLDispItems();

					if (this.ComboCameraSel.Items.Count > 0 && CameraList != null && CameraList.Count > 0)
					{
						// 最終操作のカメラが指すインデックス番号
						CameraItem sc = (from x in CameraList where x.IPAddr == info.LastSelCameraIPAddr select x).FirstOrDefault<CameraItem>();
						if (sc != null)
						{
							for (int i = 0; i < this.ComboCameraSel.Items.Count; i++)
							{
								CameraItem c = (CameraItem)this.ComboCameraSel.Items[i];
								if (c.IPAddr == sc.IPAddr)
								{
									this.ComboCameraSel.SelectedIndex = i;
									break;
								}
							}
						}
						else
						{
							this.ComboCameraSel.SelectedIndex = 0;
						}
					}

					// 前回状態エリア復帰
					List<SaveArea> areaidlist = new List<SaveArea>();

					// Saved ids are looked up in _allarea; ids that no longer exist are dropped,
					// and fresh SaveArea copies are passed to the area selector.
					foreach (int id in info.LastSelAreaIdList)
					{
						IEnumerable<SaveArea> resultArr = _allarea.Where(x => x.s_area_id == id);

						foreach(SaveArea area in resultArr)
						{
							areaidlist.Add(
									new SaveArea
									{
										s_area_id = area.s_area_id,
										s_area_name = area.s_area_name,
										s_area_order_no = area.s_area_order_no,
										s_area_regist = area.s_area_regist,
										s_area_unregist = area.s_area_unregist
									}
								);
						}
					}
					ucAreaSel.SetCheckArea(areaidlist);

					// 一覧の最新化
					checkAutoRegListUpdate.IsChecked = info.LastAutoRefreshChecked;

					// 前回状態カテゴリー復帰
					if (this.ComboCategory.Items.Count > 0 && CategoryList != null && CategoryList.Count > 0)
					{
						// 最終操作のカテゴリが指すインデックス番号
						CategoryItem sc = (from x in CategoryList where x.ID == info.LastCategoryID select x).FirstOrDefault<CategoryItem>();
						if (sc != null)
						{
							for (int i = 0; i < this.ComboCategory.Items.Count; i++)
							{
								CategoryItem c = (CategoryItem)this.ComboCategory.Items[i];
								if (c.ID == sc.ID)
								{
									ComboCategory.SelectedIndex = i;
									break;
								}
							}
						}
						else
						{	// カテゴリーが見つからない場合は状態を空白にする
							ComboCategory.SelectedIndex = -1;
						}
					}
				}
				else
				{	// 初期値設定
					// ポート指定無し＆証明書エラー対応有りはSSLオン
					int	fCertificateConfirmation = CommonUtil.GetAsInt("CertificateConfirmation");
					if (fCertificateConfirmation == 1)
					{
						_lastCamPort = 443;
						_lastCamSSL = true;
					}
					else
					{
						_lastCamPort = 80;
						_lastCamSSL = false;
					}
					SetupPortSSLDispItems();

					if (this.ComboCameraSel.Items.Count > 0)
					{
						this.ComboCameraSel.SelectedIndex = 0;
					}
					checkAutoRegListUpdate.IsChecked = true;
				}

				// Requesting the list from a 10 ms one-shot timer lets the window render first.
				if (fSearchFunction)
				{
					// 画面表示を優先させるため、登録者一覧の取得を遅らせて起動する
					timer1 = new DispatcherTimer(DispatcherPriority.Normal);
					timer1.Interval = new TimeSpan(0, 0, 0, 0, 10);	// ms
					timer1.Tick += new EventHandler(Timer1_Tick);
					timer1.Start();
				}

				Lib_CFaceDetect.CFaceDetect objCFaceDetect = new Lib_CFaceDetect.CFaceDetect();
				int	nLongSide = CommonUtil.GetAsInt("FaceDetectMaxSize");
				objCFaceDetect.init(nLongSide, nLongSide);
				objCFaceDetect.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// The handlers are detached while the stored values are written, because the SSL Checked
		/// and Unchecked handlers replace the port text with 443 or 80 and would overwrite a stored
		/// custom port such as 8080. EnableApplyButton then hides the apply button, since the
		/// display now equals the applied values.
		/// </summary>
		private void SetupPortSSLDispItems()
		{
			tboxCamPort.TextChanged	-= new System.Windows.Controls.TextChangedEventHandler(this.tboxCamPort_TextChanged);
			tboxCamPort.Text = _lastCamPort.ToString();
			tboxCamPort.TextChanged	+= new System.Windows.Controls.TextChangedEventHandler(this.tboxCamPort_TextChanged);

			checkCameraSSL.Checked	-= new System.Windows.RoutedEventHandler(checkCameraSSL_Checked);
			checkCameraSSL.Unchecked -= new System.Windows.RoutedEventHandler(checkCameraSSL_Unchecked);
			checkCameraSSL.IsChecked = _lastCamSSL;
			checkCameraSSL.Checked	+= new System.Windows.RoutedEventHandler(checkCameraSSL_Checked);
			checkCameraSSL.Unchecked += new System.Windows.RoutedEventHandler(checkCameraSSL_Unchecked);

			EnableApplyButton();
		}

		/// <summary>
		/// Stopping the timer makes it fire only once. The completion handler is subscribed here,
		/// page 0 is requested without conditions, and PersonDownLoaded runs when the list arrives.
		/// </summary>
		private void Timer1_Tick(object sender, EventArgs e)
		{
			DispatcherTimer timer = sender as DispatcherTimer;
			if (timer != null)
			{
				timer.Stop();
			}
			if (!fSearchFunction) return;

			// 登録者一覧取得（取得完了時に PersonDownLoaded を呼ぶ）
			this.uCRegistFaceSelectList1.getPersonListDone += new UCSimplePRegList.GetPersonListDone(PersonDownLoaded);
			this.uCRegistFaceSelectList1.UCListRegisteredFace_LoadPerson(null, 0);

			// The page navigator is shown only for servers at version 5.0 or later, where paging
			// and searching happen on the server.
			if (CommonUtil.IsOverFMVer5_00())
			{	// V5.0以上すべて
				ucPageNavigator1.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				ucPageNavigator1.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Updates the count right away and schedules PersonDownLoaded2 300 ms later at background
		/// priority.
		/// </summary>
		private void PersonDownLoaded(object sender, System.EventArgs e)
		{
			try
			{
				if (!fSearchFunction) return;

				timer1 = new DispatcherTimer(DispatcherPriority.Background);	// 遅らせる
				timer1.Interval = new TimeSpan(0, 0, 0, 0, 300);	// ms
				timer1.Tick += new EventHandler(PersonDownLoaded2);
				timer1.Start();

				UpdateFaceCount();
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		/// <summary>
		/// Hands the loaded items to the search control as the unfiltered source that client-side
		/// narrowing works from.
		/// </summary>
		private void PersonDownLoaded2(object sender, EventArgs e)
		{
			DispatcherTimer timer = sender as DispatcherTimer;
			if (timer != null)
			{
				timer.Stop();
			}
			if (!fSearchFunction) return;

			this.ucSearchCond.OrgListRegPersonItems = this.uCRegistFaceSelectList1.ListItems;
		}

		/// <summary>
		/// Shows "registered/max" and recalculates the page count, rounding up. Example: 45 items
		/// at 20 per page gives 2 with remainder 5, so 3 pages. The current page is passed back so
		/// the navigator keeps its position.
		/// </summary>
		private void UpdateFaceCount()
		{
			try
			{
				if (!fSearchFunction) return;

				// ラベル取得
				if (this.uCRegistFaceSelectList1.regFaces != 0)
					this.lbl_Count.Content = String.Format("{0}/{1}", this.uCRegistFaceSelectList1.regFaces.ToString(), this.resCount);
				else
					this.lbl_Count.Content = String.Format("{0}/{1}", 0.ToString(), this.resCount);

				// ページ更新
				int itemCount = this.uCRegistFaceSelectList1.TotalItemCount;
				int page = itemCount / this.uCRegistFaceSelectList1.ItemCountPerPage;		// 端数切捨て
				if ((itemCount % this.uCRegistFaceSelectList1.ItemCountPerPage) > 0)
					page++;		// 端数があったら＋１
				this.ucPageNavigator1.SetTotalPage(page, this.ucPageNavigator1.CurrentPage);
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		/// <summary>
		/// Collects the session state and saves it. UpdateCheckStatus must run first so that
		/// setarealist reflects the current checkboxes. The port and SSL saved are the last applied
		/// values, not unapplied edits in the textbox.
		/// </summary>
		private void ucDateTimeContainWindow_Closed(object sender, EventArgs e)
		{
			string selCameraIPAddr = string.Empty;
			List<int> selAreaIdList = new List<int>();
			int selCategoryID = 0;
			int camPort = _lastCamPort;
			bool camSSL = _lastCamSSL;

			// 保存状態生成
			if (ComboCameraSel.SelectedIndex >= 0)
			{
				CameraItem c = (CameraItem)ComboCameraSel.SelectedItem;
				selCameraIPAddr = c.IPAddr;
			}

			this.ucAreaSel.UpdateCheckStatus();

			foreach (SaveArea area in ucAreaSel.setarealist)
			{
				selAreaIdList.Add(area.s_area_id);
			}

			if (this.ComboCategory.SelectedIndex >= 0)
			{
				CategoryItem c = (CategoryItem)this.ComboCategory.SelectedItem;
				selCategoryID = c.ID;
			}

			SimplePRegInfo info = new SimplePRegInfo()
			{
				LastSelCameraIPAddr = selCameraIPAddr,
				LastSelAreaIdList = selAreaIdList,
				LastAutoRefreshChecked = checkAutoRegListUpdate.IsChecked.Value,
				LastCategoryID = selCategoryID,
				CameraPortNumber = camPort,
				CameraSSL = camSSL
			};

			SaveXMLInfo(info);
		}

		#region XML情報保存用メソッド

		//指定したSimplePRegInfoをXmlファイルに保存する
		//実行ファイルと同じディレクトリに保存される
		public bool SaveXMLInfo(SimplePRegInfo info)
		{
			try
			{
				string fpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string fname = Path.Combine(fpath, SAVE_INFO_FILENAME);
				System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(SimplePRegInfo));
				System.IO.StreamWriter sw = new StreamWriter(fname, false, new System.Text.UTF8Encoding(false));
				serializer.Serialize(sw, info);
				sw.Close();
				return true;
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
			return false;
		}

		//Xmlファイルを読み込み、SimplePRegInfoを取得する
		//実行ファイルと同じディレクトリから読込
		public SimplePRegInfo ReadXMLInfo()
		{
			SimplePRegInfo m_simpleInfo = null;
			try
			{
				string fpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string fname = Path.Combine(fpath, SAVE_INFO_FILENAME);
				XmlSerializer serializer = new XmlSerializer(typeof(SimplePRegInfo));
				using (StreamReader sr = new StreamReader(fname, new System.Text.UTF8Encoding(false)))
				{
					m_simpleInfo = (SimplePRegInfo)serializer.Deserialize(sr);
				}
				return m_simpleInfo;
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
			return m_simpleInfo;
		}
		#endregion

		//スナップショット実行
		private void snapShotButton_Click(object sender, RoutedEventArgs e)
		{
			ClearFaceRegListSelection();

			DispEnableControl(E_OPERATION.SNAPSHOT_EXECUTING);
			// The handler is detached so that rebuilding the list raises no selection events; it
			// is re-attached only after a successful capture.
			pictureList.SelectionChanged -= pictureList_SelectionChanged;
			Mouse.OverrideCursor = Cursors.Wait;
			int errCode = 0;
			for (int i = 0; i < 5; i++)
			{
				errCode = ExecSnapShot();
				if (errCode == 0)
				{
					pictureList.SelectionChanged += pictureList_SelectionChanged;
					break;
				}
				else if (errCode == -3)
				{
					break;
				}
				Thread.Sleep(200);
			}
			Mouse.OverrideCursor = null;
			if (errCode == 0)
			{
				DispEnableControl(E_OPERATION.SNAPFACE_DETECTED);
				// Selecting slot 0 runs pictureList_SelectionChanged. If that slot is empty, the
				// handler returns early and no face becomes selected.
				SelectPictureList(0);
			}
			else if (errCode == -1)
			{
				CommonUtil.ShowErrorDialog(Properties.Resources.STR_SMPREG_ERROR_001, "", Properties.Resources.STR_01_045, this);
				DispEnableControl(E_OPERATION.SNAPFACE_NOT_DETECTED);
			}
			else if (errCode == -2)
			{
				CommonUtil.ShowErrorDialog(Properties.Resources.STR_SMPREG_ERROR_002, Properties.Resources.STR_SMPREG_ERROR_004, Properties.Resources.STR_01_045, this);
				DispEnableControl(E_OPERATION.SNAPFACE_NOT_DETECTED);
			}
			else
			{
				DispEnableControl(E_OPERATION.SNAPFACE_NOT_DETECTED);
			}
		}

		/// <summary>
		/// Returns 0 on success, -1 when no JPEG was written, -2 when no usable face was found, and
		/// -3 after showing a dialog for an exception. The temporary file is deleted on every path.
		/// </summary>
		private int ExecSnapShot()
		{
			string filename = string.Empty;
			try
			{
				string fpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				filename = Path.Combine(fpath, TEMP_SNAP_FILENAME);
				// The stale file is removed first so that the existence check below only sees this
				// attempt's output.
				if (File.Exists(filename)) // 一時ファイルは消す
				{
					File.Delete(filename);
				}

				// Up to ten save attempts 10 ms apart. The face-frame overlay is switched off for
				// each attempt and back on whether the attempt succeeds, fails or throws.
				for (int i = 0; i < 10; i++)
				{
					DispFaceFrame(false);
					try
					{
						if (psapiView.SaveJpeg(filename))
						{
							DispFaceFrame(true);
							break;
						}
					}
					catch
					{
					}
					DispFaceFrame(true);
					Thread.Sleep(10);
				}
				Thread.Sleep(10);

				if (!File.Exists(filename))
				{
					return -1;
				}
				// Fails when no slot received an image or the detector reported no faces.
				bool ret = setRegistFaceImage(filename);
				if (!(ret && (0 < dataCnt)))
				{
					File.Delete(filename);
					return -2;
				}
			}
			catch (Exception ex)
			{
				CommonUtil.ShowErrorDialog(Properties.Resources.STR_SMPREG_ERROR_003, ex.Message, Properties.Resources.STR_01_045, this);
				return -3;
			}
			finally
			{
				try
				{
					if (File.Exists(filename))
					{
						File.Delete(filename);
					}
				}
				catch
				{
				}
			}

			return 0;
		}

		/// <summary>
		/// Detects faces in the saved still and rebuilds the thumbnail strip and the per-slot
		/// arrays. Returns true only when at least one slot keeps an image; exceptions are wrapped
		/// in FaceMatchingException.
		/// </summary>
		private bool setRegistFaceImage(string fileName)
		{
			bool bRet = false;

			try
			{
				// The detector gets a fully populated buffer of MCT_MAX_DETECT_NUM entries and
				// reports the number of faces in nCnt.
				DetectResult_ex[] detectInfoList = new DetectResult_ex[MCT_MAX_DETECT_NUM];
				{
					for (int ic = 0; ic < MCT_MAX_DETECT_NUM; ic++) detectInfoList[ic] = new DetectResult_ex();
				}
				int nCnt = 0;

				CFaceDetect cfc = new CFaceDetect();
				int	nLongSide = CommonUtil.GetAsInt("FaceDetectMaxSize");
				cfc.init(nLongSide, nLongSide);

				// 顔検出実行
				cfc.ExecDetect(fileName, ref nCnt, detectInfoList, 1, 640);
				cfc.Dispose();

				FaceDataList facedatalist = new FaceDataList(detectInfoList, nCnt);
				// Slots are padded up to MinPictureNum. Example: 2 faces give 5 slots, 3 of them
				// empty; 7 faces give 7 slots and a visible scrollbar.
				int	slotCount = facedatalist.Count;

				// 検出した顔の数
				int facecount = facedatalist.Count;

				dataCnt = facecount;

				if (slotCount < MinPictureNum)
				{
					slotCount = MinPictureNum;
				}


				BitmapImage bitmap = new BitmapImage();
				using (FileStream fs = File.OpenRead(fileName))
				{
					bitmap.BeginInit();
					// OnLoad reads the whole file before the stream closes, so the temporary JPEG
					// can be deleted afterwards. Freezing makes the bitmap immutable so it can be
					// shared by every crop.
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.StreamSource = fs;
					bitmap.EndInit();
				}

				if (bitmap.CanFreeze)
					bitmap.Freeze();

				this.images = new ImageSource[slotCount];
				this.borders = new Border[slotCount];
				this.detectFacePoses = new Rect[slotCount];

				this.eye = new RegEye[slotCount];
				for (int i = 0; i < slotCount; i++)
				{
					this.eye[i] = new RegEye();
				}

				pictureList.Items.Clear();
				this.pictureListIndex = -1;

				for (int i = 0; i < slotCount; i++)
				{
					Border border = new Border();
					border.Height = FACE_LIST_SIZE;
					border.Width = FACE_LIST_SIZE;
					border.BorderBrush = Brushes.White;
					border.BorderThickness = new Thickness(1);
					border.Padding = new Thickness(1);

					System.Windows.Controls.Image img = new Image();
					img.Height = FACE_LIST_SIZE;
					img.Width = FACE_LIST_SIZE;
					img.Stretch = Stretch.Uniform;

					// Slots past the detected count, and faces with a negative X or Y, become
					// empty placeholders.
					if (i < facecount && 0 <= facedatalist[i].X && 0 <= facedatalist[i].Y)      // 検出数より大きい添え字でない場合
					{
						int FaceExcessRatio = CommonUtil.GetAsInt("FaceExcessRegion");				// 顔はみ出し領域比率
						CroppedBitmap cb = new CroppedBitmap();
						cb.BeginInit();
						cb.Source = bitmap;
						// The crop grows the face box by FaceExcessRegion percent on each side and
						// is clamped to the image. Example: 50 % with a face at (100,80) sized
						// 60x70 gives margins of 30 and 35, so the crop is 120x140 starting at
						// (70,45).
						double dRatio = ((double)FaceExcessRatio) / 100;
						double dGapW = (Math.Ceiling(dRatio * facedatalist[i].W));			// 顔からのはみ出し領域幅
						double dGapH = (Math.Ceiling(dRatio * facedatalist[i].H));			// 顔からのはみ出し領域高さ
						int nSrcX = (facedatalist[i].X - (int)dGapW);							// 切り取り枠サイズ（X）
						int nSrcY = (facedatalist[i].Y - (int)dGapH);							// 切り取り枠サイズ（Y）
						int nSrcW = facedatalist[i].W + ((int)dGapW * 2);						// 切り取り枠サイズ（W）
						int nSrcH = facedatalist[i].H + ((int)dGapH * 2);						// 切り取り枠サイズ（H）
						if (nSrcX < 0)
						{
							nSrcX = 0;
						}
						if (nSrcY < 0)
						{
							nSrcY = 0;
						}

						// 画像範囲内に収める
						if (bitmap.PixelWidth < nSrcW + nSrcX)
							nSrcW = bitmap.PixelWidth - nSrcX;
						if (bitmap.PixelHeight < nSrcH + nSrcY)
							nSrcH = bitmap.PixelHeight - nSrcY;
						// The crop becomes a square using the smaller side; in the example above,
						// 120x140 becomes 120x120.
						nSrcW = Math.Min(nSrcW, nSrcH);		// 値が小さい方に合わせる
						nSrcH = Math.Min(nSrcW, nSrcH);		// 値が小さい方に合わせる

						cb.SourceRect = new Int32Rect(nSrcX, nSrcY, nSrcW, nSrcH);

						cb.EndInit();
						if (cb.CanFreeze)
							cb.Freeze();

						/////////////////////////////////////////////////////////////////////////
						// 分析画像生成（顔画像が回転しないよう PNG でエンコード）
						MemoryStream memstream = new MemoryStream();
						PngBitmapEncoder encoder1 = new PngBitmapEncoder();
						encoder1.Frames.Add(BitmapFrame.Create(cb));
						encoder1.Save(memstream);

						BitmapImage bmpimg = new BitmapImage();
						bmpimg.BeginInit();
						double dWidRatio = 1.0;
						double dHigRatio = 1.0;
						// Crops larger than MCT_MAX_SIZE are decoded at that size, and the face
						// box is scaled by the same ratio. Example: a 600-pixel crop gives 480 and
						// a ratio of 0.8.
						if (nSrcW > MCT_MAX_SIZE || nSrcH > MCT_MAX_SIZE)
						{
							bmpimg.DecodePixelWidth = MCT_MAX_SIZE;
							bmpimg.DecodePixelHeight = MCT_MAX_SIZE;
							dWidRatio = (double)bmpimg.DecodePixelWidth / (double)nSrcW;	// (縮小後/元)想定
							dHigRatio = (double)bmpimg.DecodePixelHeight / (double)nSrcH;
						}
						else
						{
							bmpimg.DecodePixelWidth = nSrcW;
							bmpimg.DecodePixelHeight = nSrcH;
						}
						nSrcW = bmpimg.DecodePixelWidth;
						nSrcH = bmpimg.DecodePixelHeight;
						// Decoded width and height are rounded down to a multiple of 4. Example:
						// 122 becomes 120, with a ratio of 120/122, about 0.984.
						if (nSrcW % 4 != 0)
						{
							bmpimg.DecodePixelWidth = (nSrcW - (nSrcW % 4));		// (4 の倍数にまるめ込み)
							dWidRatio = (double)bmpimg.DecodePixelWidth / (double)nSrcW;	// (縮小後/元)想定
						}
						if (nSrcH % 4 != 0)
						{
							bmpimg.DecodePixelHeight = (nSrcH - (nSrcH % 4));		// (4 の倍数にまるめ込み)
							dHigRatio = (double)bmpimg.DecodePixelHeight / (double)nSrcH;
						}

						memstream.Flush();
						bmpimg.StreamSource = memstream;
						bmpimg.EndInit();
						if (bmpimg.CanFreeze)
							bmpimg.Freeze();

						// リサイズ後画像における顔検出結果座標再計算
						detectFacePoses[i].X = (facedatalist[i].X - nSrcX) * dWidRatio;
						detectFacePoses[i].Y = (facedatalist[i].Y - nSrcY) * dHigRatio;
						detectFacePoses[i].Width = facedatalist[i].W * dWidRatio;
						detectFacePoses[i].Height = facedatalist[i].H * dHigRatio;

						// 目の位置検出
						SimplePRegPointDetectEyes objSimplePRegPointDetectEyes;

						// Eye positions are found on the decoded thumbnail inside the recalculated
						// face box and copied into this slot.
						objSimplePRegPointDetectEyes = new SimplePRegPointDetectEyes(bmpimg, detectFacePoses[i]);

						this.eye[i].Copy(objSimplePRegPointDetectEyes.eye);

						// 画像枠外まで突き抜けた場合はNGにする
						if (0 > detectFacePoses[i].X || 0 > detectFacePoses[i].Y
							|| detectFacePoses[i].X + detectFacePoses[i].Width > bmpimg.PixelWidth
							|| detectFacePoses[i].Y + detectFacePoses[i].Height > bmpimg.PixelHeight)
						{
							border.Background = new SolidColorBrush(Color.FromArgb(255, 70, 70, 70));
							img.Source = null;
							detectFacePoses[i].X = 0;
							detectFacePoses[i].Y = 0;
							detectFacePoses[i].Width = 0;
							detectFacePoses[i].Height = 0;
							//顔情報クリア
							eye[i].Clear();
						}
						else
						{
							img.Source = bmpimg;
							border.Child = img;
							bRet = true;
						}
					}
					else // 検出数を超える枠は空欄
					{
						border.Background = new SolidColorBrush(Color.FromArgb(255, 70, 70, 70));
						img.Source = null;
					}

					pictureList.Items.Add(border);

					// images holds null for empty slots; borders keeps every slot, so index i
					// always matches list item i.
					this.images[i] = img.Source;

					this.borders[i] = border;
				}

				// The scrollbar appears only when there are more slots than MinPictureNum fit.
				if (slotCount <= MinPictureNum)
				{
					ScrollViewer.SetHorizontalScrollBarVisibility(pictureList, ScrollBarVisibility.Hidden);
				}
				else
				{
					ScrollViewer.SetHorizontalScrollBarVisibility(pictureList, ScrollBarVisibility.Visible);
				}
				if (slotCount <= 0)
					return false;
			}
			catch (Exception e)
			{
				// Any failure is wrapped and rethrown; ExecSnapShot turns it into -3 and shows a
				// dialog.
				throw new FaceMatchingException(e);
			}
			if (!bRet) return false;	// 枠外まで突き抜けた場合はNGにする
			return true;
		}

		// 画像選択
		private void SelectPictureList(int idx)
		{
			try
			{
				if (pictureList.Items.Count > 0)
				{
					if (idx < pictureList.Items.Count && idx >= 0)
					{
						pictureList.SelectedIndex = idx;
						pictureList.ScrollIntoView(pictureList.Items[idx]);
					}
				}
			}
			catch
			{
			}
		}

		//選択解除
		private void ClearPictureListSelection()
		{
			try
			{
				if (pictureList.Items.Count > 0)
				{
					if (this.pictureListIndex >= 0 && this.pictureListIndex < pictureList.Items.Count)
					{
						int arrayIndex = this.pictureListIndex;
						Border border = borders[arrayIndex];
						border.BorderBrush = Brushes.White;
						pictureList.SelectionChanged -= pictureList_SelectionChanged;
						pictureList.Items.RemoveAt(arrayIndex);
						pictureList.Items.Insert(arrayIndex, border);
						pictureList.SelectionChanged += pictureList_SelectionChanged;
						this.pictureListIndex = -1;

						DispEnableControl(E_OPERATION.SNAPFACE_NOT_SELECTED); //人物画像未選択時
					}
				}
			}
			catch
			{
			}
		}

		//ピクチャリスト（画像）選択
		private void pictureList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (pictureList.SelectedItem != null)
				{
					Border border = (Border)pictureList.SelectedItem;
					if (null == border.Child)
					{
						return;
					}
				}

				int i = 0;
				int collectionCount = pictureList.Items.Count;
				int selectedindex = pictureList.SelectedIndex;
				this.pictureListIndex = selectedindex;

				for (i = 0; i < collectionCount; i++)
				{
					Border border = borders[i];
					if (i == selectedindex)
						border.BorderBrush = Brushes.Lime;
					else
						border.BorderBrush = Brushes.White;

					// Each item is removed and re-inserted so its new border colour is drawn; the
					// handler is detached meanwhile so these changes do not call it again.
					pictureList.SelectionChanged -= pictureList_SelectionChanged;
					pictureList.Items.RemoveAt(i);
					pictureList.Items.Insert(i, border);
					pictureList.SelectionChanged += pictureList_SelectionChanged;
				}

				if (0 > selectedindex)
				{   // 人物画像未選択時
					DispEnableControl(E_OPERATION.SNAPFACE_NOT_SELECTED);
				}
				else
				{
					// 登録者一覧の選択を解除
					ClearFaceRegListSelection();

					DispEnableControl(E_OPERATION.SNAPFACE_SELECTED); //人物画像選択時

					ShowEvaluation();

					// 有効期限日を更新する
					UpdateVaridityPeriodHours();

					// 名前欄にフォーカスを移す
					try
					{
						firstNameTB.Focus();
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Runs only when SimpleRegistEvaluation is 1. It opens a modal dialog with the slot's
		/// thumbnail and face box, and the eye data returned by the dialog replaces the
		/// automatically detected data for that slot.
		/// </summary>
		private void ShowEvaluation()
		{
			int fSimpleRegistEvaluation = CommonUtil.GetAsInt("SimpleRegistEvaluation");
			if (fSimpleRegistEvaluation == 1)
			{
				UCRegistFaceImageEvaluation win = new UCRegistFaceImageEvaluation();
				win.imgSrc = images[pictureListIndex];
				win.face = detectFacePoses[pictureListIndex];
				win.LangType = this.LangType;
				win.initializeWindow();

				// キャンセルボタン非表示
				win.cancelButton.Visibility = System.Windows.Visibility.Collapsed;

				win.Owner = this;
				win.ShowDialog();
				this.eye[pictureListIndex].Copy(win.eye);
			}
		}

		/// <summary>
		/// Ignored until the window is initialised, so Checked and Unchecked events raised while
		/// the XAML loads do not touch controls that are not ready.
		/// </summary>
		private void checkboxExpireDate_Checked(object sender, RoutedEventArgs e)
		{
			if (this.IsInitialized)
			{
				this.calendorExpireDate.IsEnabled = true;

				radioDeleteTypeDelete.IsEnabled = true;
				radioDeleteTypeDisable.IsEnabled = true;
			}
		}

		private void checkboxExpireDate_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.IsInitialized)
			{
				this.calendorExpireDate.IsEnabled = false;

				radioDeleteTypeDelete.IsEnabled = false;
				radioDeleteTypeDisable.IsEnabled = false;
			}
		}

		/// <summary>
		/// Validates the input, builds the registration data (new from a thumbnail or update from
		/// the list), checks capacity on all servers, then posts to each server the payload that
		/// matches its version. Any exception ends in REG_NG.
		/// </summary>
		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				DispEnableControl(E_OPERATION.REG_START);

				// A past expiry date is rejected only when the checkbox is visible and checked.
				if (checkboxExpireDate.IsVisible && checkboxExpireDate.IsChecked == true)
				{
					// 有効期限が現在日時より前の場合はエラー
					DateTime dt = this.calendorExpireDate.GetDateTime();
					if (dt < DateTime.Now)
					{
						MessageBox.Show(Properties.Resources.STR_03_044, Properties.Resources.STR_SMPREG_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
						DispEnableControl(E_OPERATION.REG_CANCEL);
						return;
					}
				}

				// エリア未指定ならメッセージを出す
				ucAreaSel.UpdateCheckStatus();
				if (ucAreaSel.setarealist.Count == 0)
				{
					UCDialog ud = new UCDialog();
					ud.Topmost = true;
					ud.ExcIconVisibility(System.Windows.Visibility.Collapsed); //注意アイコン非表示
					// 全てのエリアに対して登録処理を行います。よろしいですか？
					ud.AddMessage(Properties.Resources.STR_SMPREG_CONF_001, true);
					ud.ShowDialog();

					if (ud.opeOKClick == false)
					{   // ユーザがキャンセルしたら
						DispEnableControl(E_OPERATION.REG_CANCEL);
						return;
					}
				}

				int regCount;
				ArrayList regImageCondList;

				regCount = 0;
				regImageCondList = null;

				Mouse.OverrideCursor = Cursors.Wait; // 砂時計に切り替え

				// A selected thumbnail means a new registration; otherwise the person selected in
				// the list is updated.
				bool NewFlg = this.pictureListIndex >= 0;
				// 新規登録
				if (NewFlg == true)
				{
					NewRegistration(out regCount, out regImageCondList);
				}//登録者情報更新（登録一覧表示）
				else
				{
					UpdateRegistration(out regCount, out regImageCondList);
				}

				// NewRegistration reports its own errors and leaves the count at 0, so its
				// failures also end here.
				if (regCount <= 0 || regImageCondList == null)
				{
					Mouse.OverrideCursor = null; // 元に戻す
					// データ未作成
					CommonUtil.ShowErrorDialog(Properties.Resources.STR_SMPREG_REGIST_NG, "", Properties.Resources.STR_SMREG_BTN_TEXT_OK, this);
					DispEnableControl(E_OPERATION.REG_NG);
					return;
				}


				// 全てのサーバに登録
				JsonUtil jsonUtil = new JsonUtil();
				bool errflag = false;
				string ret = "";
				string errmsg = "";
				InterfaceHeader header = new InterfaceHeader();

				// Only SERVER_OK continues. Any other status leaves errmsg empty, so the error
				// branch further down shows the reason.
				UCRegistFaceImage.SERVER_STATUS result = CheckConnectionServer(header);
				if (result == UCRegistFaceImage.SERVER_STATUS.SERVER_OK)
				{
					String jsonObj;
					// All four payload variants are built once. The server version then chooses
					// one: for example, 550 uses the V5 payload and 320 uses the Img2 payload.
					string imgregV = jsonUtil.CreateJsonForRegistImg2(regCount.ToString(), regImageCondList);
					string imgregV4 = jsonUtil.CreateJsonForRegistImg4(regCount.ToString(), regImageCondList);
					string imgregV5 = jsonUtil.CreateJsonForRegistImg5(regCount.ToString(), regImageCondList);
					string imgregV6 = jsonUtil.CreateJsonForRegistImg6(regCount.ToString(), regImageCondList);

					// 保存済み全サーバに登録する。サーババージョンに合わせた電文を送信する。
					int tmpFMUnitVersion = CommonUtil.FMUnitVersion;
					errflag = false;
					ret = "";
					errmsg = "";
					try
					{
						foreach (XmlConfig.ServerInfo s in XmlConfig.GetAllServer())
						{
							// サーババージョンを求める
							int	nEntrServerVersion = CommonUtil.GetServerVersion(s.IpAddr, s.Port);
							if (nEntrServerVersion == 0)
							{
								// サーババージョンを取得できない場合はスキップする
								continue;
							}
							// The shared FMUnitVersion is set to each server's version so that
							// helper calls use it; the finally block restores the previous value.
							CommonUtil.FMUnitVersion = nEntrServerVersion;

							// サーババージョン単位に処理を分岐
							if (nEntrServerVersion >= 600)
							{
								jsonObj = imgregV6;
							}
							else if (nEntrServerVersion >= 500)
							{
								jsonObj = imgregV5;
							}
							else if (nEntrServerVersion >= 400)
							{
								jsonObj = imgregV4;
							}
							else
							{
								jsonObj = imgregV;
							}
							// サーバ別のURLを求める
							string url = CommonUtil.GetInterfaceUrl(ParameterInfo.KEY2_REGISTER_IMG2, s.IpAddr, s.Port);

							InterfaceHeader temp = new InterfaceHeader();
							ret = jsonUtil.PostJson(url, jsonObj, temp);
							// A server that answers NG sets errflag and copies its status into
							// header, so header shows the last failing server. errmsg keeps the
							// body of the first successful response.
							if (FaceMatchingConst.RES_NG == temp.XStatus[0])
							{
								errflag = true;
								// エラー情報を保持する
								try
								{
									if (temp.XStatus != null)
										header.XStatus = new string[] { temp.XStatus[0] };

									if (temp.XErrorCode != null)
										header.XErrorCode = new string[] { temp.XErrorCode[0] };
								}
								catch { }
							}
							else if ("" == errmsg)
							{
								errmsg = ret; // １件目の応答のみを保持する
							}
						}
					}
					finally
					{
						CommonUtil.FMUnitVersion = tmpFMUnitVersion;
					}
				}

				Mouse.OverrideCursor = null; // 元に戻す

				// A non-empty errmsg means at least one server accepted the data; with errflag
				// also set, another server refused it and an error is shown. An empty errmsg means
				// no server accepted the data or the capacity check failed.
				if (errmsg != "")
				{
					if (errflag)
					{
						CommonUtil.ShowErrorDialog(new ErrResult(0, header), this);
						DispEnableControl(E_OPERATION.REG_NG);
					}
					else
					{
						// 登録完了
						CommonUtil.ShowOKDialog(Properties.Resources.STR_SMPREG_REGIST_OK, "", Properties.Resources.STR_SMREG_BTN_TEXT_OK, this);
						DispEnableControl(E_OPERATION.REG_OK);

						// After a new registration the thumbnail selection is cleared. Without the
						// search feature the strip is also reset; with it, the captured faces stay
						// available.
						if (NewFlg == true)
						{
							// スナップショット画像枠の選択を解除
							ClearPictureListSelection();
							// 登録顔画像をクリア
							if (!fSearchFunction)
							{
								InitFaceRect();
							}

						}
						else
						{
							// 登録者一覧の選択を解除
							ClearFaceRegListSelection();
						}

						// 一覧情報を更新
						if (checkAutoRegListUpdate.IsChecked == true)
						{
							RefreshSearch();
						}
					}
				}
				else
				{
					// Capacity limits have their own messages; any other failure shows the status
					// details held in header.
					if (result == UCRegistFaceImage.SERVER_STATUS.REGIST_MAX || result == UCRegistFaceImage.SERVER_STATUS.DISPLAY_MAX)
					{
						CommonUtil.ShowErrorDialog(new ErrResult(result), this);
					}
					else
					{
						CommonUtil.ShowErrorDialog(new ErrResult(0, header), this);
					}
					DispEnableControl(E_OPERATION.REG_NG);
				}
			}
			catch (Exception ex)
			{
				DispEnableControl(E_OPERATION.REG_NG);
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		/// <summary>
		/// Builds one registration for the selected thumbnail from the form fields. On any
		/// exception the error is reported and regCount stays 0, which addButton_Click treats as
		/// failure.
		/// </summary>
		private void NewRegistration(out int regCount, out ArrayList regImagCondList)
		{
			regImagCondList = new ArrayList();
			regCount = 0;

			try
			{
				// 顔画像登録条件
				RegImageCond obj = new RegImageCond();
				// Both ids are the first MAC address followed by the local time to the
				// millisecond; they come from two separate clock reads.
				obj.rtAlarmMatchingInfoId = GetMacAddress() + ":" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
				obj.matching_list_id = GetMacAddress() + ":" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
				// The per-face key adds ":0", which matches the single face's imgId "0".
				newRtAlarmMatchingInfoId = obj.matching_list_id + ":" + "0";		// 顔毎の個別キー
				obj.lastName = ""; //NULL回避、使用しない
				string str = string.IsNullOrEmpty(this.firstNameTB.Text) ? "" : this.firstNameTB.Text;
				obj.firstName = str;																				//名前
				obj.age = ""; //NULL回避、年齢機能なし
				obj.sex = "-1"; //性別機能なし
				str = string.IsNullOrEmpty(this.remarksTB.Text) ? "" : this.remarksTB.Text;
				obj.remarks = str;																				//備考
				obj.category = "0";																			//カテゴリ
				if (0 > this.ComboCategory.SelectedIndex)
				{
				}
				else
				{
					CategoryItem c = (CategoryItem)this.ComboCategory.SelectedItem;
					obj.category = c.ID.ToString();
				}


				// エリア指定
				List<int> areaidlist = new List<int>();
				foreach (SaveArea area in ucAreaSel.setarealist)
				{
					areaidlist.Add(area.s_area_id);
				}
				obj.areagroup = areaidlist;

				obj.display_status = "1"; //画像表示OK

				double threshold = CommonUtil.GetAsDouble("AlarmSensitivity");
				// The configured sensitivity is sent scaled by 1000; for example 0.85 is sent as
				// "850".
				obj.sensitivity = (threshold * 1000).ToString();			//類似度のしきい値

				obj.registrationStatus = "0";
				obj.matchingStatus = "0";
				obj.registeredImgBinary = (BitmapImage)images[this.pictureListIndex];

				// 登録顔画像
				ArrayList imglist = new ArrayList();
				RegFaces faceregobj = new RegFaces();
				faceregobj.imgId = "0";
				faceregobj.imgBinary = (BitmapImage)images[this.pictureListIndex];
				faceregobj.rtAlarmMatchingInfoId = newRtAlarmMatchingInfoId;
				faceregobj.eye.Copy(this.eye[this.pictureListIndex]);
				imglist.Add(faceregobj);
				obj.faces = imglist;

				#region 期限日が 2099/12/31 23:59 以降なら無期限扱い
				// A date at or after the far-future cutoff unchecks the expiry checkbox, which
				// also changes the screen, and the entry is then sent as having no expiry.
				if (calendorExpireDate.GetDateTime() >= DateTime.Parse("2099/12/31 23:59:00"))
				{
					checkboxExpireDate.IsChecked = false;
				}
				#endregion

				// 有効期限
				if (checkboxExpireDate.IsVisible && checkboxExpireDate.IsChecked == true)
				{
					// UTCで設定
					obj.expire_date = calendorExpireDate.GetDateTime().ToUniversalTime().ToString("yyyy-MM-ddTHH:mm");
					if (radioDeleteTypeDisable.IsChecked == true)
					{
						obj.delete_type_flg = "3";
					}
					else
					{
						obj.delete_type_flg = "2";
					}
				}
				else
				{
					// 永久使用
					obj.expire_date = DateTime.Parse("2099/12/31 23:59:00").ToString("yyyy-MM-ddTHH:mm");
					// With no expiry, the cutoff value is formatted without UTC conversion and the
					// delete type is "3".
					obj.delete_type_flg = "3";
				}

				regImagCondList.Add(obj);
				regCount = regCount + 1;
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		/// <summary>
		/// Fetches the selected person's details from the broker. The server's values are kept for
		/// the last name, age, sex, display status, threshold and matching status, while the name,
		/// remarks, category, expiry and areas come from the form. The person's faces are resent by
		/// id without image data, and regCount is the number of those faces.
		/// </summary>
		private void UpdateRegistration(out int regCount, out ArrayList regImagCondList)
		{
			regImagCondList = new ArrayList();
			regCount = 0;

			if (!fSearchFunction) return;

			try
			{
				// 選択中の登録人物
				PersonData data = (PersonData)this.uCRegistFaceSelectList1.registerListview.SelectedItem;

				//人物が見つからない
				if (data == null)	return;

				JsonUtil jsonUtil = new JsonUtil();
				// 登録者詳細要求
				string reqJson = jsonUtil.CreateJsonForRegistDetail(data.rt_alarm_matching_info_id);
				InterfaceHeader header = new InterfaceHeader();

				//詳細情報取得URLを生成（ブローカーから取得）
				XmlConfig.ServerInfo brokerServer = XmlConfig.GetBrokerNode();
				string ret = jsonUtil.PostJson(CommonUtil.GetInterfaceUrl(ParameterInfo.KEY2_GET_REGISTERED_DETAIL, brokerServer.IpAddr, brokerServer.Port), reqJson, header);
				// Any status other than OK returns an empty list, and the caller reports the
				// failure.
				if (FaceMatchingConst.RES_OK != header.XStatus[0])
				{
					return;
				}
				if (FaceMatchingConst.RES_NG != header.XStatus[0])
				{
					dynamic register = jsonUtil.JsonToDynamicData(ret);

					RegImageCond obj = new RegImageCond();

					// 暗号化項目の復号
					string ekey = null;
					// Fields are decrypted only when a non-empty key is derived from the broker's
					// setting; otherwise they are used as received.
					ekey = jsonUtil.createEncryptKey(brokerServer.EncryptionKey);
					if (false == string.IsNullOrEmpty(ekey))
					{
						if (register.IsDefined("last_name") && register.last_name != null)
						{
							register.last_name = CryptgraphyAES.Decrypt(register.last_name, ekey);
						}
						if (register.IsDefined("first_name") && register.first_name != null)
						{
							register.first_name = CryptgraphyAES.Decrypt(register.first_name, ekey);
						}
						if (register.IsDefined("age") && register.age != null)
						{
							register.age = CryptgraphyAES.Decrypt(register.age, ekey);
						}
						if (register.IsDefined("sex") && register.sex != null)
						{
							register.sex = CryptgraphyAES.Decrypt(register.sex, ekey);
						}
						if (register.IsDefined("remarks") && register.remarks != null)
						{
							register.remarks = CryptgraphyAES.Decrypt(register.remarks, ekey);
						}
					}
					obj.rtAlarmMatchingInfoId = data.rt_alarm_matching_info_id;
					obj.matching_list_id = (string)register.matching_list_id;
					obj.lastName = (string)register.last_name;
					string str = string.IsNullOrEmpty(this.firstNameTB.Text) ? "" : this.firstNameTB.Text;
					obj.firstName = str;
					obj.age = (string)register.age;
					obj.sex = (string)register.sex;
					str = string.IsNullOrEmpty(this.remarksTB.Text) ? "" : this.remarksTB.Text;
					obj.remarks = str;
					obj.category = (string)register.category;
					// The server's category is kept unless a category is selected in the combo.
					if (0 > this.ComboCategory.SelectedIndex)
					{
					}
					else
					{
						CategoryItem c = (CategoryItem)this.ComboCategory.SelectedItem;
						obj.category = c.ID.ToString();
					}
					obj.display_status = (string)register.display_status;
					obj.sensitivity = (string)register.threshold;
					obj.matchingStatus = (string)register.matching_status;

					obj.registrationStatus = "0";

					obj.registeredImgBinary = null;

					ArrayList imglist = new ArrayList();
					foreach (dynamic key in register.sect_result)
					{ // 登録済みの顔ごとに登録情報を再生成
						RegFaces faceobj = new RegFaces();
						faceobj.rtAlarmMatchingInfoId = (string)key.rt_alarm_matching_info_id;
						faceobj.imgId = (string)key.img_id;
						faceobj.imgBinary = null;
						faceobj.eye.bEyeRegist = false;
						imglist.Add(faceobj);
						regCount = regCount + 1;
					}
					obj.faces = imglist;
					#region 期限日が 2099/12/31 23:59 以降なら無期限扱い
					if (calendorExpireDate.GetDateTime() >= DateTime.Parse("2099/12/31 23:59:00"))
					{
						checkboxExpireDate.IsChecked = false;
					}
					#endregion

					// 有効期限
					if (checkboxExpireDate.IsVisible && checkboxExpireDate.IsChecked == true)
					{
						obj.expire_date = calendorExpireDate.GetDateTime().ToUniversalTime().ToString("yyyy-MM-ddTHH:mm");
						if (radioDeleteTypeDisable.IsChecked == true)
						{
							obj.delete_type_flg = "3";
						}
						else
						{
							obj.delete_type_flg = "2";
						}
					}
					else
					{	// 永久使用
						obj.expire_date = DateTime.Parse("2099/12/31 23:59:00").ToString("yyyy-MM-ddTHH:mm");
						obj.delete_type_flg = "3";
					}


					//エリア指定
					List<int> areaidlist = new List<int>();
					foreach (SaveArea area in ucAreaSel.setarealist)
					{
						areaidlist.Add(area.s_area_id);
					}
					obj.areagroup = areaidlist;

					regImagCondList.Add(obj);
				}
			}
			catch (Exception ex)
			{
				// Rethrown so that the catch in addButton_Click reports the error and applies
				// REG_NG.
				throw new FaceMatchingException(ex);
			}
		}

		/// <summary>
		/// Reloads the current page with the current conditions. The navigator counts pages from 1
		/// and the load call from 0, and a current page of 0 loads the first page. The cursor is
		/// reset even after an exception.
		/// </summary>
		private void RefreshSearch()
		{
			try
			{
				if (!fSearchFunction) return;

				Mouse.OverrideCursor = Cursors.Wait;

				// 検索条件制御
				RegisteredImgCond regPersonConds = this.ucSearchCond.GetNarrowDownCond();

				// 現在表示中のページを更新する
				// ページ番号は 1〜
				if (ucPageNavigator1.CurrentPage > 0)
				{
					this.uCRegistFaceSelectList1.UCListRegisteredFace_LoadPerson(regPersonConds, this.ucPageNavigator1.CurrentPage - 1);
				}
				else
				{
					this.uCRegistFaceSelectList1.UCListRegisteredFace_LoadPerson(regPersonConds, 0);
				}
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
			Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// For each server, asks for the registered count and checks that one more entry still
		/// fits. It stops at the first server that is unreachable (DISCONNECT) or full
		/// (REGIST_MAX); an empty server list gives SERVER_OK. Example: 999 registered with a
		/// maximum of 1000 passes, but 1000 gives REGIST_MAX. header is filled in place so the
		/// caller can show the error.
		/// </summary>
		private UCRegistFaceImage.SERVER_STATUS CheckConnectionServer(InterfaceHeader header)
		{
			//ユニットに登録数取得要求

			JsonUtil jsonUtil = new JsonUtil();

			int tmpFMUnitVersion = CommonUtil.FMUnitVersion;
			UCRegistFaceImage.SERVER_STATUS retStatus = UCRegistFaceImage.SERVER_STATUS.SERVER_OK;
			// 保存済み全サーバに対して確認する
			try
			{
				foreach (XmlConfig.ServerInfo s in XmlConfig.GetAllServer())
				{
					// サーババージョンを求める
					CommonUtil.FMUnitVersion = CommonUtil.GetServerVersion(s.IpAddr, s.Port);
					//登録数取得URLを生成
					string url = CommonUtil.GetInterfaceUrl(ParameterInfo.KEY2_GET_REGISTERED_IMG2, s.IpAddr, s.Port);
					string typ = "2";
					//登録者一覧要求
					string reqJson = jsonUtil.CreateJsonForRegistFaceList(typ, 0);
					string ret = jsonUtil.PostJson(url, reqJson, header);
					dynamic temp = jsonUtil.JsonToDynamicData(ret);
					if (FaceMatchingConst.RES_OK != header.XStatus[0])
					{
						// ユニットに接続できない
						retStatus = UCRegistFaceImage.SERVER_STATUS.DISCONNECT;
						break;
					}

					string	strDataCount = temp.data_count;
					// int.Parse throws on a missing or non-numeric count, and that exception
					// reaches the catch in addButton_Click.
					int	registCount = int.Parse(strDataCount);
					int	newRegistCount = registCount + 1;	// 登録した場合の登録数（登録数+1）

					//登録最大数取得
					int maxRegist = int.Parse(CommonUtil.MaxRegist());
					if (newRegistCount > maxRegist)
					{
						//登録最大数
						retStatus = UCRegistFaceImage.SERVER_STATUS.REGIST_MAX;
						break;
					}
				}
			}
			finally
			{
				CommonUtil.FMUnitVersion = tmpFMUnitVersion;
			}

			return retStatus;
		}

		/// <summary>
		/// Takes the first interface, in the order returned, that is neither loopback nor tunnel,
		/// whatever its operational status. PhysicalAddress.ToString gives hex digits without
		/// separators; the constant is returned when no such interface exists.
		/// </summary>
		private string GetMacAddress()
		{
			string rt = "000000000000";

			// ネットワークインターフェースが持つすべての物理アドレスを取得する
			NetworkInterface[] nif = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface nifs in nif)
			{
				// ループバック・トンネル以外のネットワークインターフェース
				if (nifs.NetworkInterfaceType != NetworkInterfaceType.Loopback && nifs.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
				{
					rt = nifs.GetPhysicalAddress().ToString();
					// 一番最初の物理アドレスのみ取得したら終了する
					break;
				}
			}

			return rt;
		}

		#region 非表示オプションによる機能制御

		#region 顔検出枠表示
		bool DispFaceFrame(bool frameOn)
		{
			//false：枠表示しない、true：枠表示する
			return psapiView.DispFaceFrame(frameOn);
		}
		#endregion

		/// <summary>
		/// Uses the last applied port and SSL, not the current textbox contents.
		/// </summary>
		private bool StartVideo(CameraItem cam)
		{
			return psapiView.StartLiveCamera(cam.IPAddr, this._lastCamPort, cam.Channel, cam.UserName, cam.Password, this._lastCamSSL);
		}

		/// <summary>
		/// 映像上に文言を表示させる
		/// </summary>
		/// <param name="errMes"></param>
		/// <returns></returns>
		public bool DispErrText(string errMes)
		{
			if (psapiView != null)
			{
				string font = "MS UI Gothic";	// フォント
				int fonttyp = 1;		// フォント種別
				int textTyp = (string.IsNullOrEmpty(errMes)) ? 0 : 1; // テキスト種別 0：なし
				string text = errMes;     // テキスト
				int textX = 200;         // テキストX
				int textY = 150;         // テキストY
				int ColorTyp = 1;		// 文字色種別 1：色指定(16進)
				int FontSize = 12;		// 文字サイズ
				int FontColor = 16777215;		// 文字色 (0xFFFFFF)
				int WaittimerType = 0;		// 保持時間タイプ
				int Waittime = 0;		// 保持時間

				int isOK = psapiView.TitleOperation(fonttyp, textTyp, text, textX, textY, ColorTyp,
								font, FontSize, FontColor, WaittimerType, Waittime);
				if (0 == isOK) return true;
			}

			return false;
		}

		#endregion

		#region 絞込み検索
		/// <summary>
		/// From server version 5.0, the search runs on the server starting at the first page.
		/// Before that, the selection flags shown in the current list are copied by id onto the
		/// original items, and the list is narrowed on the client.
		/// </summary>
		private void ucSearchCond_SearchClick(object sender, EventArgs e)
		{
			try
			{
				ClearFaceRegListSelection();

				if (CommonUtil.IsOverFMVer5_00())
				{	// V5.0以上ならサーバ側で検索する
					this.ucPageNavigator1.SetCurrentPage(0);
					RegisteredImgCond regPersonConds = this.ucSearchCond.GetNarrowDownCond();
					this.uCRegistFaceSelectList1.UCListRegisteredFace_LoadPerson(regPersonConds, 0);
				}
				else
				{	// V5.0より前ならクライアント側で検索する
					// 前回選択内容を反映
					# region 選択状態の引き継ぎ
					IEnumerable<PersonData> ipd = this.ucSearchCond.OrgListRegPersonItems;
					IEnumerable<PersonData> orgipd = (IEnumerable<PersonData>)this.uCRegistFaceSelectList1.registerListview.ItemsSource;
					List<PersonData> lpd = new List<PersonData>();

					// Every original item is compared with every displayed item, so the work grows
					// with the product of the two list lengths.
					foreach (PersonData observp in ipd)
					{
						foreach (PersonData orgobservp in orgipd)
						{
							if (orgobservp.rt_alarm_matching_info_id == observp.rt_alarm_matching_info_id)
							{
								observp.offSelected = orgobservp.offSelected;
								observp.onSelected = orgobservp.onSelected;
								observp.isSelected = orgobservp.isSelected;
								break;
							}
						}

						lpd.Add(observp);
					}

					this.ucSearchCond.OrgListRegPersonItems = lpd.ToArray();
					# endregion

					this.uCRegistFaceSelectList1.ListItems = this.ucSearchCond.NarrowingDown_RegPerson();
				}
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		//登録者一覧検索用リストロード
		private void uCRegistFaceSelectList1_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (DesignerProperties.GetIsInDesignMode(this) == true)
				{
					return;
				}
				this.ucSearchCond.OrgListRegPersonItems = this.uCRegistFaceSelectList1.ListItems;

				// ユーザ件数更新
				UpdateFaceCount();
			}
			catch (Exception ex)
			{
				ExceptionAfterProc.AfterProc(ex);
				e.Handled = true;
			}
		}
		#endregion

		// 登録者一覧選択時処理
		private void uCRegistFaceSelectList1_SelectionChangeEvent(object sender, SelectionChangedEventArgs e)
		{
			PersonData selectedUser = (PersonData)this.uCRegistFaceSelectList1.registerListview.SelectedItem;
			//人物が見つからない。
			if (selectedUser == null) return;

			ClearPictureListSelection();

			InitFaceRect();

			firstNameTB.Text = selectedUser.name;
			remarksTB.Text = selectedUser.remarks;

			// 表示値からカテゴリを選択する
			if (this.ComboCategory.Items.Count > 0 && CategoryList != null && CategoryList.Count > 0)
			{
				// The category is matched by display name, not by id; when no name matches, the
				// combo is left blank.
				CategoryItem sc = (from x in CategoryList where x.Name == selectedUser.category select x).FirstOrDefault<CategoryItem>();
				if (sc != null)
				{
					for (int i = 0; i < this.ComboCategory.Items.Count; i++)
					{
						CategoryItem c = (CategoryItem)this.ComboCategory.Items[i];
						if (c.ID == sc.ID)
						{
							ComboCategory.SelectedIndex = i;
							break;
						}
					}
				}
				else
				{	// カテゴリーが見つからない場合は状態を空白にする
					ComboCategory.SelectedIndex = -1;
				}
			}


			if (CommonUtil.IsOverFMVer5_00())
			{	// V5.0以上

				if (string.IsNullOrEmpty(selectedUser.expireDate) == true)
				{
					checkboxExpireDate.IsChecked = false;

					radioDeleteTypeDelete.IsChecked = true;
				}
				else
				{
					checkboxExpireDate.IsChecked = true;

					try
					{
						// The stored expiry is parsed and converted to local time; a date outside
						// the picker's range is replaced by the picker's maximum.
						calendorExpireDate.SetDateTime(DateTime.Parse(selectedUser.expireDate).ToLocalTime());
					}
					catch (System.ArgumentOutOfRangeException)
					{
						// 日付が表示可能範囲を超える場合は最大値にする
						System.Windows.Forms.DateTimePicker dtp = calendorExpireDate.SrhDate.Child as System.Windows.Forms.DateTimePicker;
						calendorExpireDate.SetDateTime(dtp != null ? dtp.MaxDate : System.Windows.Forms.DateTimePicker.MaximumDateTime);
					}

					// 保存されている日付が最大値に近い場合は例外が起こる場合がある。それ対策
					try
					{
						#region 期限日が 2099/12/31 23:59 以降なら無期限扱い
						// A date at or after the cutoff is treated as no expiry: the calendar
						// returns to now plus the configured hours, here without the zero-to-one
						// adjustment, and both radios are cleared. The delete-type check below
						// then sets one radio again.
						if (calendorExpireDate.GetDateTime() >= DateTime.Parse("2099/12/31 23:59:00"))
						{
							# region 呼出し時の日付設定のデフォルト
							checkboxExpireDate.IsChecked = false;
							int hour = CommonUtil.GetAsInt("VaridityPeriodHours");
							DateTime dt = DateTime.Now.AddHours(hour);
							dt = DateTime.Parse(dt.ToString("yyyy/MM/dd HH:mm") + ":00");
							this.calendorExpireDate.SetDateTime(dt);
							radioDeleteTypeDelete.IsChecked = false;
							radioDeleteTypeDisable.IsChecked = false;
							# endregion
						}
						#endregion
					}
					catch { }

					// 削除種別が無効または空欄の場合は「無効」にする
					if (string.IsNullOrEmpty(selectedUser.deleteType) || selectedUser.deleteType == "3")
					{
						radioDeleteTypeDisable.IsChecked = true;
					}
					else
					{
						radioDeleteTypeDelete.IsChecked = true;
					}

				}
			}
			else
			{	// V5.0より前は期限日機能未サポート
			}


			//登録対象エリア
			var areaidlist = new List<SaveArea>();
			// Areas are rebuilt from _allarea in the same way as in the Loaded handler, and ids
			// that are not found are dropped.
			foreach (int areaid in selectedUser.areagroup)
			{
				var resultArr = _allarea.Where(x => x.s_area_id == areaid);

				foreach (SaveArea area in resultArr)
				{
					areaidlist.Add(
							new SaveArea
							{
								s_area_id = area.s_area_id,
								s_area_name = area.s_area_name,
								s_area_order_no = area.s_area_order_no,
								s_area_regist = area.s_area_regist,
								s_area_unregist = area.s_area_unregist
							}
						);
				}
			}

			ucAreaSel.SetCheckArea(areaidlist);

			// 「追加」を「更新」へ置換
			addButton.Content = Properties.Resources.STR_SMPREG_UPDATE;

			DispEnableControl(E_OPERATION.LIST_SELECTED); //登録済み人物選択時
		}

		/// <summary>
		/// The return inside the try leaves the whole method when search is off, so the button
		/// label and the state change below happen only when the search feature is on.
		/// </summary>
		private void ClearFaceRegListSelection()
		{
			try
			{
				if (!fSearchFunction) return;

				this.uCRegistFaceSelectList1.registerListview.UnselectAll();
			}
			catch { }
			addButton.Content = Properties.Resources.STR_SMPREG_ADD;
			DispEnableControl(E_OPERATION.LIST_NOT_SELECTED); //登録済み人物未選択時
		}

		/// <summary>
		/// Only a visible navigator with a page of 1 or more triggers a load; the page number is
		/// converted to the loader's 0-based index.
		/// </summary>
		private void ucPageNavigator1_CurrentPageChanged(object sender, PageNavigatorChangePageEventArgs e)
		{
			UCPageNavigator navigator = sender as UCPageNavigator;
			if (navigator != null && navigator.IsVisible)
			{
				if (e.NewCurrentPage > 0)
				{
					RegisteredImgCond regPersonConds = this.ucSearchCond.GetNarrowDownCond();

					this.uCRegistFaceSelectList1.UCListRegisteredFace_LoadPerson(regPersonConds, e.NewCurrentPage - 1);
				}
			}
		}

		private void refreshButton_Click(object sender, RoutedEventArgs e)
		{
			RefreshSearch();
		}

		/// <summary>
		/// Closing raises Closed, which saves the session state.
		/// </summary>
		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		// 「クリア」ボタン押下処理
		private void clearButton_Click(object sender, RoutedEventArgs e)
		{
			AllClear();
		}

		// クリア処理本文
		private void AllClear()
		{
			// スナップショット画像枠表示状態を元に戻す
			ClearPictureListSelection();

			// 登録顔画像をクリア
			InitFaceRect();

			// 入力欄初期化
			ResetInputFields();

			// 検索条件リセット
			ResetSearchFields();

			// 選択中の登録人物がいたら選択状態を解除する
			ClearFaceRegListSelection();

			DispEnableControl(E_OPERATION.CLEARED);
		}

		private void clearNameButton_Click(object sender, RoutedEventArgs e)
		{
			this.firstNameTB.Text = "";
		}

		private void clearRemarksButton_Click(object sender, RoutedEventArgs e)
		{
			this.remarksTB.Text = "";
		}

		/// <summary>
		/// Selecting a camera first resets the port and SSL controls to the last applied values,
		/// discarding unapplied edits, and then starts the video. On failure, a certificate error
		/// code is turned into its specific message; otherwise a generic connection message is
		/// drawn on the video.
		/// </summary>
		private void ComboCameraSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (ComboCameraSel.SelectedIndex >= 0)
				{
					DispEnableControl(E_OPERATION.CAMERA_SEL);

					// 選択カメラ変更時はポート設定も変更
					SetupPortSSLDispItems();

					CameraItem cam = (CameraItem)ComboCameraSel.SelectedItem;
					if (StartVideo(cam) == true)
					{
						DispEnableControl(E_OPERATION.VIDEO_STARTED);
						DispErrText(string.Empty);
						DispFaceFrame(true); // 顔検出枠表示
					}
					else
					{
						DispEnableControl(E_OPERATION.VIDEO_FAILED);
						string errMes = Properties.Resources.STR_SMREG_SETUP_CONNECT_NG;
						if (psapiView.certValidationErr != 0)
						{
							switch ((CertValidation.SslPolicyErrorsJsonCustom)psapiView.certValidationErr)
							{
								case CertValidation.SslPolicyErrorsJsonCustom.CertificateErrors:
									errMes = Properties.Resources.STR_FAILED_FOR_RESULT_CERTIFICATE_S;
									break;
								case CertValidation.SslPolicyErrorsJsonCustom.ExpiredDate:
									errMes = Properties.Resources.STR_FAILED_FOR_RESULT_CERTIFICATE_EXPIRED_DATE_S;
									break;
								case CertValidation.SslPolicyErrorsJsonCustom.NameMismatch:
									errMes = Properties.Resources.STR_FAILED_FOR_RESULT_CERTIFICATE_NAME_MISMATCH_S;
									break;
							}
						}
						DispErrText(errMes);
					}
				}
			}
			catch (Exception ex)
			{
				DispEnableControl(E_OPERATION.VIDEO_FAILED);
				ExceptionAfterProc.AfterProc(ex);
			}
		}

		/// <summary>
		/// Switching SSL sets the protocol's default port; the text change also runs
		/// EnableApplyButton through TextChanged.
		/// </summary>
		private void checkCameraSSL_Checked(object sender, RoutedEventArgs e)
		{
			tboxCamPort.Text = "443";
			EnableApplyButton();
		}

		private void checkCameraSSL_Unchecked(object sender, RoutedEventArgs e)
		{
			tboxCamPort.Text = "80";
			EnableApplyButton();
		}

		private void tboxCamPort_TextChanged(object sender, TextChangedEventArgs e)
		{
			EnableApplyButton();
		}

		/// <summary>
		/// Shows the apply button only while the textbox port or the SSL checkbox differs from the
		/// applied values.
		/// </summary>
		private void EnableApplyButton()
		{
			if (CommonUtil.GetInt(tboxCamPort.Text, 0) == _lastCamPort &&
				checkCameraSSL.IsChecked == _lastCamSSL)
			{
				applyCamPortSSLButton.IsEnabled = false;
				applyCamPortSSLButton.Visibility = Visibility.Collapsed;
			}
			else
			{
				applyCamPortSSLButton.Visibility = Visibility.Visible;
				applyCamPortSSLButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// A port of 0 or less is replaced by the protocol default (443 with SSL, 80 without) and
		/// stored as applied. The camera selection handler is then run again to restart the video;
		/// passing null is acceptable because that handler does not read its event arguments.
		/// </summary>
		private void applyPortSSLButton_Click(object sender, RoutedEventArgs e)
		{
			applyCamPortSSLButton.IsEnabled = false;
			bool SSL = checkCameraSSL.IsChecked == true;
			int port = CommonUtil.GetInt(tboxCamPort.Text, 0);
			if (port <= 0)
			{
				port = SSL ? 443 : 80;
			}
			_lastCamPort = port;
			_lastCamSSL = SSL;
			EnableApplyButton();
			ComboCameraSel_SelectionChanged(ComboCameraSel, null);
		}

		/// <summary>
		/// Operation states passed to DispEnableControl; each value selects one set of enablement
		/// changes.
		/// </summary>
		private enum E_OPERATION : int
		{
			WAKEUP = 0,
			CAMERA_SEL = 1,
			VIDEO_STARTED = 2,
			VIDEO_FAILED = 3,
			CLEARED = 4,
			SNAPSHOT_EXECUTING = 5,
			SNAPFACE_NOT_DETECTED = 6,
			SNAPFACE_DETECTED = 7,
			SNAPFACE_SELECTED = 8,
			SNAPFACE_NOT_SELECTED = 9,
			LIST_SELECTED = 10,
			LIST_NOT_SELECTED = 11,
			REG_START = 12,
			REG_OK = 13,
			REG_NG = 14,
			REG_CANCEL = 15,
			CLOSE = 16,
		}
	}
}
