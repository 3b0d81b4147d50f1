/*
 * Keeps the application-wide settings in XML files under a work folder in the roaming AppData
 * folder, using the static AppParam values as the live copy. Save copies AppParam into a fresh
 * ApplicationProfile and writes it, then writes a separate common file holding language, theme and
 * user name. Load reads the common file first and then the settings file. It checks, clamps and
 * converts each value back into AppParam, then moves old profile files and settles the wallpaper
 * flags from the files on disk. Colors are stored as AARRGGBB hex strings and the user name as a
 * URI-escaped string.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VELMEVIK;

namespace SelviRen
{
    /// <summary>
    /// Serialized settings record; its public fields and properties become the XML content written
    /// by LibUtil.SaveProfile.
    /// </summary>
    public class ApplicationProfile : IProfileBase
    {
        /// <summary>
        /// Save always writes 400; Load treats any value below 400 as an older layout when checking
        /// the user profile folder.
        /// </summary>
        public int Version { get; set; }

        public LibParam.FunctionTab FunctionTabSelect { get; set; }

        /// <summary>
        /// Selected color as eight hex digits in AARRGGBB order; Load ignores the alpha pair.
        /// </summary>
        public string SelectColor { get; set; } = "FFFF0000";

        /// <summary>
        /// Twenty custom colors, each an AARRGGBB hex string; Save and Load index
        /// AppParam.CustomColor with the same positions.
        /// </summary>
        public string[] CustomColor { get; set; } = new string[20];

        /// <summary>
        /// Index into CustomColor; Load clamps it to 0..19.
        /// </summary>
        public int CustomColorSelect;

        public string ProfileFilePath { get; set; } = "";

        public string FirmwareFilePath { get; set; } = "";

        public string SelectDevice { get; set; } = "";

        public LibParam.DeviceType SelectDeviceType { get; set; } = LibParam.DeviceType.Unknown;

        /// <summary>
        /// A stored length of zero means no placement was saved, and Load then keeps AppParam's
        /// placement length at zero.
        /// </summary>
        public Win32Api.WINDOWPLACEMENT WindowPlacement;
        
        public string AppWallpaperPath = "";

        public Rect AppWallpaperRect = new Rect( 0, 0, 0, 0 );

        public int AppWallpaperBlur;

        public string AppUserImagePath = "";

        public Rect AppUserImageRect = new Rect( 0, 0, 0, 0 );

        public LibParam.WapllPaperType KeyboardTopPanel;

        public Color KeyboardPanelUserColor = System.Windows.Media.Colors.Red;

        public string KeyboardWallpaperPath = "";

        public Rect KeyboardWallpaperRect = new Rect( 0, 0, 0, 0 );

        public int KeyboardWallpaperBlur;

        public bool KeyboardWallpaperSwitch = true;

        public LibParam.KeyRefreshTimig KeyboardRefreshTiming;

        public int KeyboardRefreshRate;

        public string OutputImagePath = "";

        public string OutputCsvPath = "";

        public string[] KeyMappingOther { get; set; } = new string[0];

        public string PrinterName = "";

        public double PrintZoom = 2.0;

        public double PrintOffsetX;

        public double PrintOffsetY;

        public bool PrintKeyboardImageAll;

        public bool MacroSkipLoopWaitWarning;

        public ApplicationProfile()
        {
            // 空の場合に20回色データを読み込んでフリーズしていたフリをすることがあるため 20color all zero
            for( int i = 0; i < CustomColor.Count(); i++ )
            {
                CustomColor[i] = "00000000";
            }
        }

        /// <summary>
        /// Deserializes the XML stream into an ApplicationProfile and replaces the caller's object
        /// only when XmlUtil reports NoError; otherwise the caller keeps its original object and
        /// gets the error code back.
        /// </summary>
        public LibParam.AppError Read( ref IProfileBase ProfileObject, Stream memoryStream )
        {
            ApplicationProfile profile = ProfileObject as ApplicationProfile;
            LibParam.AppError e = XmlUtil.ReadXmlAs<ApplicationProfile>( ref profile, memoryStream );
            if( e == LibParam.AppError.NoError )
            {
                ProfileObject = profile;
            }
            return e;
        }

        /// <summary>
        /// Builds a new record from AppParam rather than from this instance's fields, so the values
        /// saved are always the current AppParam values.
        /// </summary>
        public void Save()
        {
            ApplicationProfile profile = new ApplicationProfile();
            profile.FunctionTabSelect = AppParam.FunctionTabSelect;

            Color nowcolor = AppParam.SelectColor;
            // Writes alpha, red, green and blue as two hex digits each; opaque red gives
            // "FFFF0000".
            profile.SelectColor = string.Format( "{0:X2}{1:X2}{2:X2}{3:X2}", nowcolor.A, nowcolor.R, nowcolor.G, nowcolor.B );

            for( int i = 0; i < profile.CustomColor.Count(); i++ )
            {
                nowcolor = AppParam.CustomColor[i];
                profile.CustomColor[i] = string.Format( "{0:X2}{1:X2}{2:X2}{3:X2}", nowcolor.A, nowcolor.R, nowcolor.G, nowcolor.B );
            }
            profile.CustomColorSelect = AppParam.CustomColorSelect;

            // Only the folder part of the firmware path is kept, ending in a backslash, so a file
            // name never reaches the settings file.
            profile.FirmwareFilePath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( AppParam.FirmwareFilePath ) );
            profile.ProfileFilePath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( AppParam.UserProfileFilePath ) );
            profile.SelectDevice = AppParam.SelectDevice;
            profile.SelectDeviceType = AppParam.SelectDeviceType;
            profile.WindowPlacement = AppParam.WindowPlacement;
            profile.AppWallpaperPath = AppParam.AppWallpaperPath;
            profile.AppWallpaperRect = AppParam.AppWallpaperRect;
            profile.AppWallpaperBlur = AppParam.AppWallpaperBlur;
            profile.AppUserImagePath = AppParam.AppUserImagePath;
            profile.AppUserImageRect = AppParam.AppUserImageRect;
            profile.KeyboardTopPanel = AppParam.KeyboardTopPanel;
            profile.KeyboardPanelUserColor = AppParam.KeyboardPanelUserColor;
            profile.KeyboardWallpaperPath = AppParam.KeyboardWallpaperPath;
            profile.KeyboardWallpaperRect = AppParam.KeyboardWallpaperRect;
            profile.KeyboardWallpaperBlur = AppParam.KeyboardWallpaperBlur;
            profile.KeyboardWallpaperSwitch = AppParam.KeyboardWallpaperSwitch;
            profile.KeyboardRefreshTiming = AppParam.KeyboardRefreshTiming;
            profile.KeyboardRefreshRate = AppParam.KeyboardRefreshRate;
            profile.OutputImagePath = AppParam.OutputImagePath;
            profile.OutputCsvPath = AppParam.OutputCsvPath;
            profile.KeyMappingOther = AppParam.KeyMappingOther.ToArray();
            profile.PrinterName = AppParam.PrinterName;
            profile.PrintZoom = AppParam.PrintZoom;
            profile.PrintOffsetX = AppParam.PrintOffsetX;
            profile.PrintOffsetY = AppParam.PrintOffsetY;
            profile.PrintKeyboardImageAll = AppParam.PrintKeyboardImageAll;
            profile.MacroSkipLoopWaitWarning = AppParam.MacroSkipLoopWaitWarning;

            profile.Version = 400;

            // The work folder is the roaming AppData folder plus APP_WORK_PATH; Load builds the
            // same path to find both files.
            string sFolderPath = LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) );
            sFolderPath += AppParam.APP_WORK_PATH;

            // The folder must exist before SaveProfile writes into it.
            System.IO.Directory.CreateDirectory( sFolderPath );
            LibUtil.SaveProfile( sFolderPath + AppParam.APP_SETTINGS_INI, ref profile );

            // 共通設定ファイル (設定ダイアログで変えた言語、テーマ、ユーザー名)
            CommonProfile commonProfile = new CommonProfile();
            commonProfile.Language = AppParam.AppLanguage;
            commonProfile.Theme = AppParam.AppTheme;
            // Escaped so any character in the name survives the XML file; the load code reverses
            // this with Uri.UnescapeDataString.
            commonProfile.UserName = Uri.EscapeDataString( AppParam.UserName );
            LibUtil.SaveProfile( sFolderPath + AppParam.APP_COMMON_INI, ref commonProfile );
        }

        public void Verify( ref ApplicationProfile profile)
        {

        }

        /// <summary>
        /// Sets language, theme and user name from the common file. If that file does not load,
        /// only the language is read, from the registry, and theme and user name keep their current
        /// and default values. The returned code is ignored by Load.
        /// </summary>
        private LibParam.AppError Load_CommonProfile()
        {
            // 共通設定ファイル読込
            AppParam.UserName = AppParam.USER_NAME_DEFAULT;
            CommonProfile commonProfile;
            LibParam.AppError e = LibUtil.LoadProfile( LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) ) + AppParam.APP_WORK_PATH + AppParam.APP_COMMON_INI, out commonProfile );
            if( e == LibParam.AppError.NoError )
            {
                // 選択された言語とテーマ
                AppParam.AppLanguage = commonProfile.Language;
                AppParam.AppTheme    = commonProfile.Theme;
                AppParam.UserName    = Uri.UnescapeDataString( commonProfile.UserName );
            }
            else
            {
                // レジストリから言語のみ
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Drasanex\OBRARIX Software", false );
                if( regkey == null )
                {
                    regkey = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\WOW6432Node\Drasanex\OBRARIX Software", false );
                    if( regkey == null )
                    {
                        AppParam.AppLanguage = LibParam.AppLanguage.ENGLISH;
                    }
                    else
                    {
                        AppParam.AppLanguage = ( (string)regkey.GetValue( "Language" ) == "Japanese" ) ? LibParam.AppLanguage.JAPANESE : LibParam.AppLanguage.ENGLISH;
                        regkey.Close();
                    }
                }
                else
                {
                    AppParam.AppLanguage = ( (string)regkey.GetValue( "Language" ) == "Japanese" ) ? LibParam.AppLanguage.JAPANESE : LibParam.AppLanguage.ENGLISH;
                    regkey.Close();
                }
            }

            // 言語に合わせてユーザー名を修正
            if( AppParam.UserName == AppParam.USER_NAME_DEFAULT && AppParam.AppLanguage == LibParam.AppLanguage.JAPANESE )
            {
                AppParam.UserName = AppParam.USER_NAME_DEFAULT_JPN;
            }
            if( AppParam.UserName == AppParam.USER_NAME_DEFAULT_JPN && AppParam.AppLanguage == LibParam.AppLanguage.ENGLISH )
            {
                AppParam.UserName = AppParam.USER_NAME_DEFAULT;
            }

            return e;
        }

        /// <summary>
        /// Must run before code that reads AppParam settings, since it fills them. When the
        /// settings file does not load, only the function tab gets a default and the other AppParam
        /// values stay as they are.
        /// </summary>
        public void Load()
        {
            string sFolderPath = LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) );
            sFolderPath += AppParam.APP_WORK_PATH;

            LibUtil.CreateDirectory( sFolderPath );

            // 共通設定ファイル読込
            Load_CommonProfile();



            // 最終設定読込
            // ファイル存在チェック
            ApplicationProfile profileObject = null;
            string sSettingsFilePath = sFolderPath + AppParam.APP_SETTINGS_INI;
            if( LibUtil.LoadProfile( sSettingsFilePath, out profileObject ) == LibParam.AppError.NoError )
            {
                ApplicationProfile profile = profileObject;

                // プロファイルの検証
                Verify( ref profile );

                // Verify runs before any value is copied, so any change it makes to profile is
                // what reaches AppParam.
                AppParam.FunctionTabSelect = profile.FunctionTabSelect;

                uint el;
                // Parses the hex string; a bad value falls back to 0xFFFF0000. "FF00C2FE" gives
                // red 0x00, green 0xC2, blue 0xFE.
                if( !uint.TryParse( profile.SelectColor, NumberStyles.AllowHexSpecifier, null, out el ) )
                {
                    el = 0xFFFF0000;
                }
                AppParam.SelectColor = Color.FromRgb(
                    (byte)( ( el >> 16 ) & 0xFF ),
                    (byte)( ( el >> 8 ) & 0xFF ),
                    (byte)( ( el >> 0 ) & 0xFF )
                    );

                // Custom colors are applied only when the last stored entry is "00FFFFFF" in any
                // letter case; otherwise AppParam.CustomColor and CustomColorSelect keep their
                // current values.
                if( profile.CustomColor[profile.CustomColor.Count() - 1].Equals( "00FFFFFF", StringComparison.OrdinalIgnoreCase ) )
                {
                    for( int i = 0; i < profile.CustomColor.Count(); i++ )
                    {
                        if( !uint.TryParse( profile.CustomColor[i], NumberStyles.AllowHexSpecifier, null, out el ) )
                        {
                            // An unparsable entry becomes transparent white, matching the marker
                            // value checked above.
                            el = 0x00FFFFFF;
                        }
                        AppParam.CustomColor[i] = Color.FromArgb(
                                (byte)( ( el >> 24 ) & 0xFF ),
                                (byte)( ( el >> 16 ) & 0xFF ),
                                (byte)( ( el >> 8 ) & 0xFF ),
                                (byte)( ( el >> 0 ) & 0xFF )
                                );
                    }
                    // Clamps the index to the array; with 20 colors a stored 25 becomes 19 and -3
                    // becomes 0.
                    AppParam.CustomColorSelect = Math.Max( 0, Math.Min( AppParam.CustomColor.Count() - 1, profile.CustomColorSelect ) );
                }

                AppParam.FirmwareFilePath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( profile.FirmwareFilePath ) );
                // An empty stored folder leaves UserProfileFilePath alone, so the default chosen
                // further down can apply.
                if( profile.ProfileFilePath != "" )
                {
                    AppParam.UserProfileFilePath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( profile.ProfileFilePath ) );
                    // R3のディレクトリ構成と一致していた場合は対象から除外する
                    if ( profile.Version < 400 )
                    {
                        // Profiles saved before version 400 may point at the old
                        // APP_WORK_PATH_OLD_R3 folder under the Personal special folder; a
                        // case-insensitive match is redirected to the same place under
                        // APP_WORK_PATH.
                        string sOldPath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ) ) + AppParam.APP_WORK_PATH_OLD_R3 + "Profile\\") );
                        if( string.Compare( AppParam.UserProfileFilePath, sOldPath, true ) == 0 )
                        {
                            AppParam.UserProfileFilePath = LibUtil.PathAddBackslash( LibUtil.GetDirectoryName( LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ) ) + AppParam.APP_WORK_PATH + "Profile\\" ) );
                        }
                    }
                }
                AppParam.SelectDevice = profile.SelectDevice;
                AppParam.SelectDeviceType = profile.SelectDeviceType;
                // Resetting the length first means a saved placement with zero length leaves no
                // placement in effect.
                AppParam.WindowPlacement.length = 0;
                if( profile.WindowPlacement.length != 0 )
                {
                    AppParam.WindowPlacement = profile.WindowPlacement;
                }
                AppParam.AppWallpaperPath = profile.AppWallpaperPath;
                AppParam.AppWallpaperRect = profile.AppWallpaperRect;
                AppParam.AppWallpaperBlur = profile.AppWallpaperBlur;
                AppParam.AppUserImagePath = profile.AppUserImagePath;
                AppParam.AppUserImageRect = profile.AppUserImageRect;
                AppParam.KeyboardTopPanel = profile.KeyboardTopPanel;
                AppParam.KeyboardPanelUserColor = profile.KeyboardPanelUserColor;
                AppParam.KeyboardWallpaperPath = profile.KeyboardWallpaperPath;
                AppParam.KeyboardWallpaperRect = profile.KeyboardWallpaperRect;
                AppParam.KeyboardWallpaperBlur = profile.KeyboardWallpaperBlur;
                AppParam.KeyboardWallpaperSwitch = profile.KeyboardWallpaperSwitch;
                AppParam.KeyboardRefreshTiming = profile.KeyboardRefreshTiming;
                // Clamps the rate to 1000..10000, so a stored 0 becomes 1000 and 20000 becomes
                // 10000.
                AppParam.KeyboardRefreshRate = Math.Max( 1000, Math.Min( profile.KeyboardRefreshRate, 10000 ) );
                AppParam.OutputImagePath = profile.OutputImagePath;
                AppParam.OutputCsvPath = profile.OutputCsvPath;
                // Copies into a new list so later edits to AppParam do not change the deserialized
                // array.
                AppParam.KeyMappingOther = new List<string>( profile.KeyMappingOther );
                AppParam.PrinterName = profile.PrinterName;
                AppParam.PrintZoom = profile.PrintZoom;
                AppParam.PrintOffsetX = profile.PrintOffsetX;
                AppParam.PrintOffsetY = profile.PrintOffsetY;

                AppParam.PrintKeyboardImageAll = profile.PrintKeyboardImageAll;
                AppParam.MacroSkipLoopWaitWarning = profile.MacroSkipLoopWaitWarning;
            }
            else
            {
                AppParam.FunctionTabSelect = LibParam.FunctionTab.FUNCTION_RGB;
            }

            if(AppParam.FirmwareFilePath == "")
            {
                AppParam.FirmwareFilePath = LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ) );
            }
            // Profile files once kept under the AppData work folder are moved to the default
            // folder under the Personal special folder before that default is used.
            string sOldUserProfilePath = sFolderPath + "Profile\\";
            string sDefaultUserProfilePath = LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ) );
            sDefaultUserProfilePath = sDefaultUserProfilePath + AppParam.APP_WORK_PATH + "Profile\\";
            MoveOldPathUserProfile( sOldUserProfilePath, sDefaultUserProfilePath );

            if(AppParam.UserProfileFilePath == "")
            {
                AppParam.UserProfileFilePath = sDefaultUserProfilePath;
            }
            LibUtil.CreateDirectory( AppParam.UserProfileFilePath );

            string sAppWallpaperPath = sFolderPath + AppParam.APP_WALLPAPER_FILE;
            // An empty stored path means no app wallpaper is chosen, so the copied wallpaper file
            // is deleted; the enable flag then follows whether the file exists.
            if( AppParam.AppWallpaperPath == "" )
            {
                LibUtil.FileDelete( sAppWallpaperPath );
            }
            AppParam.AppWallpaperIsEnable = ( File.Exists( sAppWallpaperPath ) );

            string sKeyboardWallpaperPath = sFolderPath + AppParam.KEY_WALLPAPER_FILE;
            if( AppParam.KeyboardWallpaperPath == "" )
            {
                LibUtil.FileDelete( sKeyboardWallpaperPath );
            }
            AppParam.KeyboardWallpaperIsEnable = File.Exists( sKeyboardWallpaperPath );
            // The switch stays off if it was off, and otherwise follows whether the keyboard
            // wallpaper file exists.
            AppParam.KeyboardWallpaperSwitch = !AppParam.KeyboardWallpaperSwitch ? AppParam.KeyboardWallpaperSwitch : AppParam.KeyboardWallpaperIsEnable;
        }

        // User情報のみ取得
        public static LibParam.AppError Recive_UserInfo()
        {
            // 共通設定ファイル読込
            CommonProfile commonProfile;
            LibParam.AppError e = LibUtil.LoadProfile( LibUtil.PathAddBackslash( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) ) + AppParam.APP_WORK_PATH + AppParam.APP_COMMON_INI, out commonProfile );
            if(e == LibParam.AppError.NoError )
            {
                AppParam.UserName = Uri.UnescapeDataString( commonProfile.UserName );
            }
            else
            {
                AppParam.UserName = AppParam.USER_NAME_DEFAULT;
            }
            return e;
        }

        /// <summary>
        /// Moves each top-level .prf file from the old folder into the default folder, skipping
        /// names that already exist there. If the old folder is missing, Directory.GetFiles throws
        /// and the catch ends the move with nothing done.
        /// </summary>
        private void MoveOldPathUserProfile(string oldUserProfilePath, string defaultUserProfilePath)
        {
            try
            {
                string[] files;

                files = Directory.GetFiles( oldUserProfilePath, "*.prf", SearchOption.TopDirectoryOnly );
                if( files.Count() > 0 )
                {
                    // The target folder is created only when there is at least one file to move.
                    Directory.CreateDirectory( defaultUserProfilePath );
                    for ( int i = 0; i < files.Count(); i ++ )
                    {
                        string sOldPath = files[i];
                        string sNewPath = defaultUserProfilePath + Path.GetFileName( files[i] );
                        if ( !File.Exists( sNewPath ) )
                        {   // 上書きしない
                            File.Move( sOldPath, sNewPath );
                        }
                    }
                }
            }
            catch
            {   // 何かエラーが起きても動作には影響しない
            }
        }
    }
}
