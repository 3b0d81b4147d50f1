using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// DialogEditText.xaml の相互作用ロジック
	/// MainWindow.ExecDialogEditText sets the title, the text and the edit mode before showing
	/// the dialog, and reads EditText back when it returns true.
	/// </summary>
	public partial class DialogEditText : Window
	{
		/// <summary>
		/// ダイアログタイトル
		/// </summary>
		public string DialogTitle = "";
		/// <summary>
		/// 編集テキスト
		/// </summary>
		public string EditText = "";
		/// <summary>
		/// 入力制限
		/// </summary>
		public LibParam.CustomLimitEditMode editMode;

		public DialogEditText()
		{
			InitializeComponent();

			// イベント登録
			this.PreviewKeyDown += new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;
			Apply_AppTheme();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The caller sets the fields after construction, so they are applied here.
			labelTitle.Content = DialogTitle;
			edit_text.Init(editMode);
			edit_text.SetText(EditText);
			edit_text.Focus();
		}

		private void Apply_AppTheme()
		{
			string theme = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
			string url = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
			button_close.Content = new Image { Source = new BitmapImage(new Uri(url, UriKind.Absolute)), Stretch = Stretch.None };
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// イベント削除
			this.PreviewKeyDown -= new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog -= CloseDialogFromMain;
		}

		private void HandleEsc(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		private void CloseDialogFromMain(object sender, EventArgs e)
		{
			button_cancel_Click(this, new RoutedEventArgs());
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// ウィンドウのドラッグ移動対応
			Rect titlerect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
			if (titlerect.Contains(e.GetPosition(borderWindow)))
			{
				DragMove();
			}
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void button_ok_Click(object sender, RoutedEventArgs e)
		{
			EditText = edit_text.GetText();
			this.DialogResult = true;
			this.Close();
		}
	}
}
