/*
 * Holds everything one device entry shows: its identifying strings, theme-dependent images, text
 * brushes and background gradient colors, and the state, icon and command of a firmware update
 * button. The constructor reads AppParam.AppTheme once and fills every theme-dependent default
 * from it, so instances created before a theme change keep the old look. All other properties keep
 * their type defaults until they are set from outside. ToString joins the identifying strings into
 * one line of text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;

namespace VELMEVIK
{
    public class Customer
    {
        // デバイス名
        public string DeviceName { get; set; }

        // デバイスタイプ
        public string DeviceType { get; set; }

        // モデル番号
        public string ModelNumber { get; set; }

        // ハンドル番号
        public string HardNumber { get; set; }
        public string Model_R2 { get; set; }

        // 接続方式
        public string ConnectType { get; set; }
        public string ConnectUSBPath { get; set; }

        // キーボード画像
        public BitmapImage ImageKB { get; set; }

        // マウス画像
        public BitmapImage ImageMouse { get; set; }

        // IF画像
        public BitmapImage ImageIF { get; set; }

        // 矢印画像
        public BitmapImage ImageArrow { get; set; }
        public Visibility VisibilityNormal { get; set; }
        public Visibility VisibilityCollabo { get; set; }

        // コラボ画像
        public BitmapSource ImageCollabo { get; set; }

        // デバイスタイプ文字色
        public Brush DeviceLabelColor { get; set; }

        // ファームバージョン文字色
        public Brush FirmwareLabelColor { get; set; }

        // 背景色グラデーション(開始ポイント)
        public Point GradPoint0 { get; set; }

        // 背景色グラデーション(終了ポイント)
        public Point GradPoint1 { get; set; }

        // 背景色 - 非選択時 - グラデーション1つ目の色
        public Color GradColorNormal0 { get; set; }

        // 背景色 - 非選択時 - グラデーション2つ目の色
        public Color GradColorNormal1 { get; set; }

        // 背景色 - 選択時 - グラデーション1つ目の色
        public Color GradColorSelect0 { get; set; }

        // 背景色 - 選択時 - グラデーション2つ目の色
        public Color GradColorSelect1 { get; set; }

        // ファームウェアバーションタイトル
        public string FirmwareVersionTitle { get; set; }

        // ファームウェアバージョン
        public string FirmwareVersionValue { get; set; }

        // ファームウェアアップデートボタン ツールチップ
        public string FirmwareUpdateTooltip { get; set; }

        // ファームウェアアップデートボタン 表示/非表示
        public Visibility FirmwareUpdateVisibe { get; set; }

        // ファームウェアアップデートボタン 有効/無効
        public bool FirmwareUpdateEnable { get; set; }

        // ファームウェアアップデートボタン アイコン
        public Image FirmwareUpdateIcon { get; set; }

        // ファームウェアアップデートボタン コマンド
        public DelegateCommand FirmwareUpdateCommand { get; set; }

        public bool isFindDeviceOnly { get; set; }

        public double OpacityIsEnableConnect { get; set; }

        public Customer()
        {
            // A new entry starts in the normal layout, with the collaboration visibility
            // collapsed.
            VisibilityNormal = Visibility.Visible;
            VisibilityCollabo = Visibility.Collapsed;
            // Both points share y 0.5, so the gradient axis is horizontal, running from x 0.6 to x
            // 1.0.
            GradPoint0 = new Point(0.6, 0.5);
            GradPoint1 = new Point(1.0, 0.5);
            // The dark theme gets white label text, and any other theme gets a fixed dark RGB
            // color; the firmware label below uses the same rule.
            DeviceLabelColor = new SolidColorBrush((AppParam.AppTheme == LibParam.AppTheme.Dark) ? Colors.White : Color.FromRgb(20, 20, 20));
            FirmwareLabelColor = new SolidColorBrush((AppParam.AppTheme == LibParam.AppTheme.Dark) ? Colors.White : Color.FromRgb(20, 20, 20));

            // Each pair receives a single color, so the unselected and selected backgrounds stay
            // flat until the two stops are set apart.
            GradColorNormal0 = GradColorNormal1 = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? Color.FromRgb(60, 60, 60) : Color.FromRgb(240, 240, 240);
            GradColorSelect0 = GradColorSelect1 = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? Color.FromRgb(76, 76, 76) : Color.FromRgb(249, 249, 249);

            string imagePath = AppParam.AppTheme.ToString() + "/connect@2x.png";
            ImageArrow = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.RelativeOrAbsolute));
            imagePath = AppParam.AppTheme.ToString() + "/invalid-name@2x.png";
            // The update icon is built as a ready Image element with Stretch.None, so it keeps the
            // bitmap's own size wherever it is placed.
            FirmwareUpdateIcon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.RelativeOrAbsolute)),
                Stretch = Stretch.None,
            };
        }

        public override string ToString()
        {
            // Null properties concatenate as empty text, so a partly filled entry still yields all
            // five separators; ModelNumber and the images are left out.
            return DeviceName + " - " + DeviceType + " - " + HardNumber + " - " + Model_R2 + " - " + ConnectType + " - " +ConnectUSBPath;
        }
    }

}
