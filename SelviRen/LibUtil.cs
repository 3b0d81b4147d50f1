using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelviRen
{
    /// <summary>
    /// ライブラリ共通の処理 (パス、ファイル、プロファイル、色、画像、ダイアログ)
    /// </summary>
    public static class LibUtil
    {
        /// <summary>
        /// Entry name of the XML inside a profile archive when the caller names none: device
        /// profiles (.key, .mou, .r3k), Application.def and the settings files.
        /// </summary>
        private const string PROFILE_ENTRY_NAME = "profile.xml";

        #region 配列
        public static T[] Alloc<T>(int count, T value)
        {
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = value;
            }
            return array;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }
        #endregion

        #region 文字列・数値
        /// <summary>
        /// 大文字小文字を区別しない部分一致
        /// </summary>
        public static bool ContainsI(string str, string value)
        {
            return str != null && str.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Profile and settings numbers are written with a '.' whatever the user's culture.
        /// </summary>
        public static double DoubleParse(string str)
        {
            return double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// マクロ名の前後の空白を除く
        /// </summary>
        public static string TrimStringMacroName(string name)
        {
            return name.Trim();
        }
        #endregion

        #region パス・ファイル
        /// <summary>
        /// 実行ファイルのフォルダ (末尾に \ 付き)
        /// </summary>
        public static string GetApplicationFolderPath()
        {
            return PathAddBackslash(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// An empty path stays empty, so callers can still test for "no folder set".
        /// </summary>
        public static string PathAddBackslash(string path)
        {
            if (path != "" && !path.EndsWith("\\") && !path.EndsWith("/"))
            {
                path += "\\";
            }
            return path;
        }

        /// <summary>
        /// The part before the last separator: "C:\a\b.prf" and "C:\a\" both give "C:\a". A path
        /// without a separator gives "".
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            int index = (path == null) ? -1 : path.LastIndexOfAny(new char[] { '\\', '/' });
            return (index < 0) ? "" : path.Substring(0, index);
        }

        public static string NormalizationPath(string path)
        {
            try
            {
                path = Path.GetFullPath(path);
            }
            catch
            {
            }
            return path;
        }

        /// <summary>
        /// The path itself, or its nearest parent folder that exists ("" when none does).
        /// </summary>
        public static string ExtractEnablePath(string path)
        {
            while (path != "" && !Directory.Exists(path))
            {
                path = GetDirectoryName(path);
            }
            return PathAddBackslash(path);
        }

        /// <summary>
        /// A name in folderPath that does not exist yet; the file is not created.
        /// </summary>
        public static string GetTempFilePath(string folderPath)
        {
            return PathAddBackslash(folderPath) + Guid.NewGuid().ToString("N") + ".tmp";
        }

        public static LibParam.AppError CreateDirectory(string path)
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch
            {
                err = LibParam.AppError.FileWrite;
            }
            return err;
        }

        /// <summary>
        /// A file that is not there counts as deleted.
        /// </summary>
        public static LibParam.AppError FileDelete(string path)
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                err = LibParam.AppError.FileWrite;
            }
            return err;
        }

        /// <summary>
        /// フォルダ内のファイル一覧 (フォルダが無い時は空)
        /// </summary>
        public static string[] GetFiles(string path)
        {
            string[] files = new string[0];
            try
            {
                if (Directory.Exists(path))
                {
                    files = Directory.GetFiles(path);
                }
            }
            catch
            {
            }
            return files;
        }

        /// <summary>
        /// フォルダに書き込めるか (一時ファイルを作って消す)
        /// </summary>
        public static bool IsEnableFoldrWrite(string path)
        {
            bool enable = false;
            try
            {
                string tempPath = GetTempFilePath(path);
                File.WriteAllBytes(tempPath, new byte[0]);
                File.Delete(tempPath);
                enable = true;
            }
            catch
            {
            }
            return enable;
        }

        /// <summary>
        /// CRC-16 (CCITT, 0x1021, start 0xFFFF) of the whole stream. The stream is rewound before
        /// and after, so the caller can copy it afterwards.
        /// </summary>
        public static UInt16 calc_crc(Stream stream)
        {
            UInt16 crc = 0xFFFF;
            int data;

            stream.Seek(0, SeekOrigin.Begin);
            while ((data = stream.ReadByte()) != -1)
            {
                crc ^= (UInt16)(data << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = ((crc & 0x8000) != 0) ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            stream.Seek(0, SeekOrigin.Begin);
            return crc;
        }
        #endregion

        #region プロファイル
        /// <summary>
        /// Reads the XML entry name (PROFILE_ENTRY_NAME when null) of the profile archive at
        /// filePath (ZipUtil: index.xml with a CRC per entry). profile is null unless the load
        /// succeeds.
        /// </summary>
        public static LibParam.AppError LoadProfile<T>(string filePath, out T profile, string name = null) where T : new()
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            string entryName = name ?? PROFILE_ENTRY_NAME;
            Dictionary<string, object> fileList = new Dictionary<string, object>();

            profile = default(T);
            if (!File.Exists(filePath))
            {
                err = LibParam.AppError.FileNotExist;
            }
            if (err == LibParam.AppError.NoError)
            {
                fileList[entryName] = new T();
                err = ZipUtil.Load(filePath, fileList);
            }
            if (err == LibParam.AppError.NoError)
            {
                profile = (T)fileList[entryName];
            }
            return err;
        }

        /// <summary>
        /// Writes profile as the XML entry name (PROFILE_ENTRY_NAME when null) of the archive at
        /// filePath; other entries of an existing archive are kept.
        /// </summary>
        public static LibParam.AppError SaveProfile<T>(string filePath, ref T profile, string name = null)
        {
            MemoryStream memoryStream = new MemoryStream();
            LibParam.AppError err = XmlUtil.Save(profile, memoryStream);
            if (err == LibParam.AppError.NoError)
            {
                Dictionary<string, Stream> fileList = new Dictionary<string, Stream>();
                fileList[name ?? PROFILE_ENTRY_NAME] = memoryStream;
                err = ZipUtil.Append(filePath, fileList);
            }
            return err;
        }
        #endregion

        #region 色・矩形
        /// <summary>
        /// "AARRGGBB" (hex), the form ApplicationProfile writes.
        /// </summary>
        public static Color StrToColorArgb(string str)
        {
            uint argb = uint.Parse(str, NumberStyles.AllowHexSpecifier);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// "RRGGBB" (hex), opaque.
        /// </summary>
        public static Color StrToColor(string str)
        {
            uint rgb = uint.Parse(str, NumberStyles.AllowHexSpecifier);
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }

        /// <summary>
        /// 全矩形を囲む矩形 (空の配列は Rect.Empty)
        /// </summary>
        public static Rect UnionRect(ref Rect[] rects)
        {
            Rect union = Rect.Empty;
            for (int i = 0; i < rects.Length; i++)
            {
                union.Union(rects[i]);
            }
            return union;
        }

        public static bool IsRectZero(Rect rect)
        {
            return rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0;
        }
        #endregion

        #region 画像
        /// <summary>
        /// The whole file is read at once, so the file is not kept open or locked afterwards.
        /// </summary>
        public static LibParam.AppError LoadImageFile(string path, out BitmapImage image)
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            image = null;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    image = bitmap;
                }
            }
            catch
            {
                err = LibParam.AppError.FileRead;
            }
            return err;
        }

        /// <summary>
        /// The image's source (or, when image is null, the file at path) decoded at width x height
        /// pixels. A size of 0 follows the other one's scale; both 0 keep the image's own size.
        /// </summary>
        public static BitmapImage OptimalLoadImage(BitmapImage image, string path, int width, int height)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = (image != null) ? image.UriSource : new Uri(path, UriKind.RelativeOrAbsolute);
            bitmap.DecodePixelWidth = width;
            bitmap.DecodePixelHeight = height;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }
        #endregion

        #region コントロール
        /// <summary>
        /// R3 画面のフォント (Control, TextBlock 共通の FontFamily)
        /// </summary>
        public static void InitControlFontR3(FrameworkElement control)
        {
            control.SetValue(TextElement.FontFamilyProperty, new FontFamily("Segoe UI"));
        }

        /// <summary>
        /// ダイアログ位置調整: centerOwner (default) centres the dialog on its Owner, which callers
        /// set right after this call; false centres it on the screen.
        /// </summary>
        public static void DialogLocate(Window parent, Window dialog, bool centerOwner = true)
        {
            dialog.WindowStartupLocation = centerOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Selects the item whose Tag reads tag; the selection is unchanged when none does.
        /// </summary>
        public static void Select_ComboBoxItemByTag(ComboBox comboBox, string tag)
        {
            foreach (object item in comboBox.Items)
            {
                FrameworkElement element = item as FrameworkElement;
                if (element != null && element.Tag != null && element.Tag.ToString() == tag)
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// The selected item's Tag as a number, -1 when nothing is selected.
        /// </summary>
        public static int Get_ComboBoxSelectedItemTagInt(ComboBox comboBox)
        {
            FrameworkElement element = comboBox.SelectedItem as FrameworkElement;
            return (element == null) ? -1 : Convert.ToInt32(element.Tag, CultureInfo.InvariantCulture);
        }
        #endregion

        #region キーボード配列
        /// <summary>
        /// The input language of the current keyboard layout: JAPANESE for a Japanese layout,
        /// ENGLISH otherwise (also where user32 is not there, as under Mono in the tests).
        /// </summary>
        public static LibParam.AppLanguage getKeyboardLayout()
        {
            LibParam.AppLanguage language = LibParam.AppLanguage.ENGLISH;
            try
            {
                // 下位ワードが言語ID (0x0411 = 日本語)
                if ((Win32Api.GetKeyboardLayout(0).ToInt64() & 0xFFFF) == 0x0411)
                {
                    language = LibParam.AppLanguage.JAPANESE;
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return language;
        }

        public static bool IsJisKeyboardLayout()
        {
            return getKeyboardLayout() == LibParam.AppLanguage.JAPANESE;
        }
        #endregion
    }
}
