/*
 * Represents one mouse for the settings UI. It loads a model profile that supplies the button
 * layout and tab images, and opens the device through the inherited ObrarixMouse commands. It also
 * keeps the device's button, LED, DPI, lift-off and custom-key settings in public fields.
 * LoadDeviceParam fills those fields from the device, and the CMD_RegistSetting override copies
 * them into mouseSetting_FWBackUp after each successful commit. MouseSetting_Restore writes that
 * backup back to the device, and Close runs it before RmClose. CMD_FactorySetting sets aside the
 * backup and sets mouseSetting_Initialized, so a reset does not replace what Restore will write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static SelviRen.LibUtil;

using VELMEVIK;

namespace SelviRen
{
    /// <summary>
    /// Adds profile, device-info and backup handling on top of ObrarixMouse's device commands. The
    /// public setting fields are filled by LoadDeviceParam and read by MouseSetting_Backup.
    /// </summary>
    public class MouseEntry : ObrarixMouse, IDeviceEntry
    {
        /// <summary>
        /// Empty until LoadProfile succeeds, and reset to empty by any failed load; IsEnable only
        /// tests whether it is non-empty.
        /// </summary>
        private string ProfilePath;
        public string _ModelName;
        public MButtonEntry[] ButtonList;
        public string _ProfileExt;
        /// <summary>
        /// Filled by LoadProfile from the profile's tab images and looked up by TabBodyImage; null
        /// until a profile has loaded.
        /// </summary>
        private Dictionary<string, BitmapImage> _tabBodyImages;
        //Device Parameter (Mouse Device Info.)
        public string _ModelNumber;
        public string _FirmwareVersion;
        /// <summary>
        /// Filled together with the model number and firmware version by Open or GetDeviceInfo.
        /// </summary>
        public string _FirmwareVersionCompare;
        //Mouse Settings
        public byte[] ButtonSettingList;    ////Button functions.... Disable(0), Enable(1)
        public byte IndicatorEnable;  //LED Indicator  0=disable, 1=enable
        public byte LogoEnable;       //Logo LED       0=disable, 1=enable
        public LibParam.LedColor Color;          //LED color
        public LibParam.eLuminance Luminance;     //LED Luminance
        //Setting 1 ~ 4   Disable(0), Enable(1)
        public byte[] dpiSettingEnable;
        //Setting 1 ~ 4  （X,Y）200~16000DPI
        public int[] dpiSettingValue;
        /// <summary>
        /// Index of the active DPI slot; MouseSetting_Restore writes this slot after the others.
        /// </summary>
        public LibParam.DpiSettingNo DpiSelected;   //current

        // common Settings for mouse.
        public MouseSetting_FwBackUp mouseSetting_FWBackUp;
        //MouseSetting 初期値取得できた
        public bool mouseSetting_Initialized;

        /// <summary>
        /// Read from the device in LoadDeviceParam and copied into the backup, but
        /// MouseSetting_Restore does not send it back.
        /// </summary>
        public LibParam.LoD LiftOffDistance;
        /// <summary>
        /// Read from the device in LoadDeviceParam only; it is not copied into the backup.
        /// </summary>
        public LibParam.ReportDiscriptor ReportDiscriptor;
        /// <summary>
        /// Four entries; after LoadDeviceParam they hold buttons 3 to 6 in that order.
        /// </summary>
        public UserMProfileFile.CustomKeyEntry[] CustomKeyList;

        //コンストラクタ
        public MouseEntry()
        {
            //디바이스 파라미터
            ProfilePath = "";
            _ProfileExt = "";
            ButtonList = new MButtonEntry[0];

            int i;

            //마우스 설정
            ButtonSettingList = new byte[6];
            for (i = 0; i < ButtonSettingList.Count(); i++)
            {
                ButtonSettingList[i] = 0;
            }
            // System.Enum.GetNames() は昇順ソートしているので DPI 1,2,3,4 の順になる
            int tmpDpiSettingListCount = Enum.GetNames(typeof(LibParam.DpiSettingNo)).Count();
            //DPI組み合わせ
            dpiSettingEnable = new byte[tmpDpiSettingListCount];
            // Sized by the number of DpiSettingNo names; LoadDeviceParam fills indices 0 to 3.
            dpiSettingValue = new int[tmpDpiSettingListCount];

            //DPI1~4まで存在してる
            for (i = 0; i < tmpDpiSettingListCount; i++)
            {
                dpiSettingEnable[i] = 0;
                dpiSettingValue[i] = 0;
            }

            //カスタムキー設定
            CustomKeyList = new UserMProfileFile.CustomKeyEntry[4];
            // Every entry starts as Button1 with no modifier or key code until LoadDeviceParam
            // assigns buttons 3 to 6.
            for (i = 0; i < CustomKeyList.Count(); i++)
            {
                CustomKeyList[i] = new UserMProfileFile.CustomKeyEntry();
                CustomKeyList[i].Code = LibParam.ButtonNo.Button1;
                CustomKeyList[i].Modifier = 0;
                CustomKeyList[i].KeyCode = 0;
            }


            // Created here so the null checks in MouseSetting_Backup and MouseSetting_Restore
            // pass. The flag cleared below makes the first successful LoadDeviceParam take a
            // backup.
            mouseSetting_FWBackUp = new MouseSetting_FwBackUp();
            //マウス初期化完了状態
            mouseSetting_Initialized = false;
        }

        //Single Profile が無効？
        public bool IsEnable()
        {
            // 対応機種情報がないと無効
            return (ProfilePath != "");
        }

        /// <summary>
        /// Scans every Key value and returns the first whose name matches vkString, ignoring case,
        /// or Key.None when none matches.
        /// </summary>
        private Key toVkCode(string vkString)
        {
            Key vkCode = Key.None;

            foreach (Key t in Enum.GetValues(typeof(Key)))
            {
                if (String.Compare(t.ToString(), vkString, true) == 0)
                {
                    vkCode = t;
                    break;
                }
            }
            return vkCode;
        }

        /// <summary>
        /// Reads a MouseProfile through LibUtil.LoadProfile, then builds ButtonList from its
        /// entries and loads the tab images. Any exception during that conversion turns the result
        /// into BadParam. ProfilePath is set to path only when the whole load returned NoError.
        /// </summary>
        public LibParam.AppError LoadProfile(string path)
        {
            LibParam.AppError appErr = LibParam.AppError.NoError;

            MouseProfile mp = null;
            appErr = LibUtil.LoadProfile<MouseProfile>(path, out mp, null);
            if (appErr == LibParam.AppError.NoError)
            {
                try
                {
                    ModelName = mp.Name;
                    _ProfileExt = mp.ProfileExt;
                    ButtonList = new MButtonEntry[mp.ButtonList.Count()];
                    for (int i = 0; i < mp.ButtonList.Count(); i++)
                    {
                        // Margin is text of four comma-separated numbers in the order left, top,
                        // right, bottom; for example "10,20,0,5" gives Thickness(10,20,0,5). Fewer
                        // than four parts or a non-number throws, and the catch below turns that
                        // into BadParam. Double.Parse uses the current culture.
                        string[] marginParams = mp.ButtonList[i].Margin.Split(',');
                        double left = System.Double.Parse(marginParams[0]);
                        double top = System.Double.Parse(marginParams[1]);
                        double right = System.Double.Parse(marginParams[2]);
                        double bottom = System.Double.Parse(marginParams[3]);
                        Thickness margin = new Thickness(left, top, right, bottom);
                        // Align holds the integer value of HorizontalAlignment as text, e.g. "2"
                        // for Right; the cast does not reject numbers outside the enum.
                        HorizontalAlignment align = (HorizontalAlignment)System.Int32.Parse(mp.ButtonList[i].Align);
                        ButtonList[i] = new MButtonEntry(mp.ButtonList[i].Name, (LibParam.ButtonNo)mp.ButtonList[i].Code, margin, align);
                    }
                    // Profile file path で loaded-profile を検索可能とする
                    mp.ProfilePath = path;

                    // A failure here also lands in the catch, so ButtonList may already be rebuilt
                    // when BadParam is returned.
                    mp.LoadMouseTabImages(out _tabBodyImages);
                    appErr = LibParam.AppError.NoError;
                }
                catch
                {
                    appErr = LibParam.AppError.BadParam;
                }
            }
            // Clears ProfilePath on any failure, so IsEnable reports false after a bad load.
            ProfilePath = ((appErr == LibParam.AppError.NoError) ? path : "");

            return appErr;
        }

        /// <summary>
        /// Opens the device with RmOpen; device info is read when the open succeeds or reports
        /// AbortFirmwareUpdate. An info error replaces the open result; otherwise the open result,
        /// including AbortFirmwareUpdate, is returned.
        /// </summary>
        public LibParam.AppError Open(string path)
        {
            LibParam.AppError appErr = LibParam.AppError.NoError;

            appErr = RmOpen(path);
            if (appErr == LibParam.AppError.NoError ||
                appErr == LibParam.AppError.AbortFirmwareUpdate)      // <-- for Mouse.
            {
                // Get Info.
                //Mouse info get
                LibParam.AppError appErr2 = CMD_GetDeviceInfo(out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);
                appErr = ((appErr2 != LibParam.AppError.NoError) ? appErr2 : appErr);
            }
            return appErr;
        }

        //ボタン設定復元
        public LibParam.AppError MouseSetting_Restore()
        {
            // Starts as Error, so a missing backup returns Error without touching the device.
            LibParam.AppError apprErr = LibParam.AppError.Error;

            if (this.mouseSetting_FWBackUp == null)
                return apprErr;

            //ファクトリリセット
            if (mouseSetting_FWBackUp != null)
            {
                //ボタン1,2を変更可能状態にする
                apprErr = CMD_SetBtn12Setting((mouseSetting_FWBackUp.ButtonSettingList[0] == 1 ? 0 : 1));

                //ボタン3~6
                if (apprErr == LibParam.AppError.NoError)
                {
                    // Each step runs only while every earlier step returned NoError, so the first
                    // failure skips the rest. Buttons 1 and 2 went through CMD_SetBtn12Setting
                    // above with an inverted flag: a stored 1 is sent as 0 and anything else as 1.
                    // This loop sends indices from 2 up to the numeric value of ButtonNo.Button6.
                    for (int i = 2; i <= (int)LibParam.ButtonNo.Button6; i++)
                    {
                        if (apprErr == LibParam.AppError.NoError)
                        {
                            apprErr = CMD_SetBtnFuncSetting(i, mouseSetting_FWBackUp.ButtonSettingList[i]);
                        }
                    }
                }

                //カスタムキー機能
                if (apprErr == LibParam.AppError.NoError && IsSupportedCustomKeySetting)
                {
                    // Runs only when IsSupportedCustomKeySetting holds; each stored entry is sent
                    // with its button code, modifier and key code.
                    for (int i = 0; i < mouseSetting_FWBackUp.CustomKeyList.Count(); i++)
                    {
                        if (apprErr == LibParam.AppError.NoError)
                        {
                            UserMProfileFile.CustomKeyEntry e = mouseSetting_FWBackUp.CustomKeyList[i];
                            apprErr = CMD_SetCustomKeysSetting((int)e.Code, e.Modifier, e.KeyCode);
                        }
                    }
                }

                //LED
                if (apprErr == LibParam.AppError.NoError)
                {
                    // Colour and luminance are sent as their integer enum values.
                    apprErr = CMD_SetLedSetting((int)mouseSetting_FWBackUp.Color, (int)mouseSetting_FWBackUp.Luminance, mouseSetting_FWBackUp.IndicatorEnable, mouseSetting_FWBackUp.LogoEnable);
                }

                //Sensor DPI設定
                if (apprErr == LibParam.AppError.NoError)
                {
                    //デフォルト設定
                    for (int i = 0; i < 4; i++)
                    {
                        // Writes the non-selected slots first and the selected one last. Each slot
                        // write replaces the previous result, so only the selected slot's result
                        // decides whether the commit below runs.
                        if (i != (int)mouseSetting_FWBackUp.DpiSelected)
                        {
                            apprErr = CMD_SetSensorDpiSetting(i, mouseSetting_FWBackUp.dpiSettingEnable[i], mouseSetting_FWBackUp.dpiSettingValue[i]);
                        }
                    }
                    //選択
                    int selectedDpi = ((int)mouseSetting_FWBackUp.DpiSelected);
                    apprErr = CMD_SetSensorDpiSetting(selectedDpi, mouseSetting_FWBackUp.dpiSettingEnable[selectedDpi], mouseSetting_FWBackUp.dpiSettingValue[selectedDpi]);
                }

                //レジスト設定
                if (apprErr == LibParam.AppError.NoError)
                {
                    // Calls the override below, which on success copies the current live fields
                    // into mouseSetting_FWBackUp.
                    apprErr = CMD_RegistSetting();
                }
            }

            return apprErr;
        }

        //マウス制御終了
        public LibParam.AppError Close()
        {
            //ボタン設定復元
            MouseSetting_Restore();

            //マウスクローズ
            return RmClose();
        }

        /// <summary>
        /// Fills the three info fields from RmGetMouseInfo for the given path; unlike Open, it does
        /// not call RmOpen here.
        /// </summary>
        public LibParam.AppError GetDeviceInfo(string path)
        {
            LibParam.AppError appErr = RmGetMouseInfo(path, out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);
            return appErr;
        }

        //ファクトリーリセット
        public override LibParam.AppError CMD_FactorySetting()
        {
            // After the base reset succeeds, a new backup object built from the current one is
            // kept aside. LoadDeviceParam then refreshes the fields from the device, and the kept
            // backup is put back so the reset values do not replace it. Setting
            // mouseSetting_Initialized makes the next LoadDeviceParam skip its backup once. The
            // method returns the LoadDeviceParam result.
            LibParam.AppError appErr = base.CMD_FactorySetting();
            if (appErr == LibParam.AppError.NoError)
            {
                //初期化データ復元
                MouseSetting_FwBackUp  backup = new MouseSetting_FwBackUp(this.mouseSetting_FWBackUp);
                //マウス設定値取得
                appErr = LoadDeviceParam();
                this.mouseSetting_FWBackUp = backup;
                mouseSetting_Initialized = true;
            }
            return appErr;
        }

        //設定値をマウスへレジストする
        public override LibParam.AppError CMD_RegistSetting()
        {
            // After a successful base commit, the backup is updated to match the live fields, so
            // it follows each successful commit that Close later restores.
            LibParam.AppError appErr = base.CMD_RegistSetting();
            if (appErr == LibParam.AppError.NoError)
            {
                appErr = MouseSetting_Backup();
            }
            return appErr;
        }

        public LibParam.AppError LoadDeviceStatus(DeviceParamPart param, out bool changed)
        {
            LibParam.AppError appErr = LibParam.AppError.NoError;
            changed = false;
            return appErr;
        }

        //ボタン設定バックアップ
        public LibParam.AppError MouseSetting_Backup()
        {
            // Copies the live fields element by element into the backup's existing arrays and
            // entries rather than sharing references with them. It copies six buttons, every
            // custom-key entry and four DPI slots. The backup's arrays must be at least that long.
            if (this.mouseSetting_FWBackUp == null)
                return LibParam.AppError.Error;

            //ボタン設定、LED, DPI切替等バックアップ
            for (int i = 0; i < 6; i++)
            {
                mouseSetting_FWBackUp.ButtonSettingList[i] = ButtonSettingList[i];
            }
            for (int i = 0; i < CustomKeyList.Count(); i++)
            {
                UserMProfileFile.CustomKeyEntry src = CustomKeyList[i];
                mouseSetting_FWBackUp.CustomKeyList[i].Code = src.Code;
                mouseSetting_FWBackUp.CustomKeyList[i].Modifier = src.Modifier;
                mouseSetting_FWBackUp.CustomKeyList[i].KeyCode = src.KeyCode;
            }
            mouseSetting_FWBackUp.Color = Color;
            mouseSetting_FWBackUp.Luminance = Luminance;
            mouseSetting_FWBackUp.IndicatorEnable = IndicatorEnable;
            mouseSetting_FWBackUp.LogoEnable = LogoEnable;
            //DPI
            for (int i = 0; i < 4; i++)
            {
                mouseSetting_FWBackUp.dpiSettingEnable[i] = dpiSettingEnable[i];
                mouseSetting_FWBackUp.dpiSettingValue[i] = dpiSettingValue[i];
            }
            mouseSetting_FWBackUp.DpiSelected = DpiSelected;

            mouseSetting_FWBackUp.LiftOffDistance = LiftOffDistance;
            return LibParam.AppError.NoError;
        }
        //Retrieve mouse settings
        public LibParam.AppError LoadDeviceParam()
        {
            // Reads all settings from the device into the fields and returns the result of that
            // read. The first block runs only for firmware without custom-key support. In that
            // case, any of buttons 3 to 6 assigned SpecialButton1 or Custom is reset to its plain
            // function, with HidWait after each successful write. The results of those writes do
            // not reach the returned value.
            LibParam.AppError apprErr = LibParam.AppError.NoError;
            LibParam.AppError apprErr2 = LibParam.AppError.NoError;

            //rev1.1 ~ rev1.3のファームでButton3,4,5,6が設定ボタン状態で送られてくるため、Nullにして送り返す
            if (apprErr2 == LibParam.AppError.NoError)
            {
                if (IsSupportedCustomKeySetting == false)
                {
                    ObrarixMouse.RmSettings _tmpSettings;
                    //マウス本体の設定値をすべて取得
                    if (CMD_GetMouseSettings(out _tmpSettings, IsSupportedCustomKeySetting) == LibParam.AppError.NoError)
                    {
                        //ボタン7を設定ボタンに割り当てている場合
                        if (_tmpSettings.Button3Setting == (int)LibParam.ButtonFunctionSetting.SpecialButton1 ||
                            _tmpSettings.Button3Setting == (int)LibParam.ButtonFunctionSetting.Custom)
                        {
                            // For example, a Button3Setting equal to SpecialButton1 is rewritten
                            // to ButtonFunctionSetting.Button3; the same check repeats for buttons
                            // 4 to 6.
                            apprErr2 = CMD_SetBtnFuncSetting((int)LibParam.ButtonNo.Button3, (int)LibParam.ButtonFunctionSetting.Button3);
                            if (apprErr2 == LibParam.AppError.NoError)
                                AppParam.Device.HidWait();
                        }
                        //ボタン8を設定ボタンに割り当てている場合
                        if (_tmpSettings.Button4Setting == (int)LibParam.ButtonFunctionSetting.SpecialButton1 ||
                            _tmpSettings.Button4Setting == (int)LibParam.ButtonFunctionSetting.Custom)
                        {
                            apprErr2 = CMD_SetBtnFuncSetting((int)LibParam.ButtonNo.Button4, (int)LibParam.ButtonFunctionSetting.Button4);
                            if (apprErr2 == LibParam.AppError.NoError)
                                AppParam.Device.HidWait();
                        }
                        //ボタン9を設定ボタンに割り当てている場合
                        if (_tmpSettings.Button5Setting == (int)LibParam.ButtonFunctionSetting.SpecialButton1 ||
                            _tmpSettings.Button5Setting == (int)LibParam.ButtonFunctionSetting.Custom)
                        {
                            apprErr2 = CMD_SetBtnFuncSetting((int)LibParam.ButtonNo.Button5, (int)LibParam.ButtonFunctionSetting.Button5);
                            if (apprErr2 == LibParam.AppError.NoError)
                                AppParam.Device.HidWait();
                        }
                        //ボタン10を設定ボタンに割り当てている場合
                        if (_tmpSettings.Button6Setting == (int)LibParam.ButtonFunctionSetting.SpecialButton1 ||
                            _tmpSettings.Button6Setting == (int)LibParam.ButtonFunctionSetting.Custom)
                        {
                            apprErr2 = CMD_SetBtnFuncSetting((int)LibParam.ButtonNo.Button6, (int)LibParam.ButtonFunctionSetting.Button6);
                            if (apprErr2 == LibParam.AppError.NoError)
                                AppParam.Device.HidWait();
                        }
                    }
                }
            }

            //rev1.0じゃない場合はマウス設定を読み込む
            //リビジョン1.0未満じゃない場合は 設定済み値が取得出来る
            apprErr2 = LibParam.AppError.NoError;

            ObrarixMouse.RmSettings recvSettings;
            //マウス本体の設定値をすべて取得(rev1.0に対応)
            apprErr2 = CMD_GetMouseSettings(out recvSettings, IsSupportedCustomKeySetting);
            // The fields change only when this read succeeds; on failure they keep their earlier
            // values.
            if (apprErr2 == LibParam.AppError.NoError)
            {
                //ボタン1~6
                ButtonSettingList[0] = recvSettings.Button1Setting;
                ButtonSettingList[1] = recvSettings.Button2Setting;
                ButtonSettingList[2] = recvSettings.Button3Setting;
                ButtonSettingList[3] = recvSettings.Button4Setting;
                ButtonSettingList[4] = recvSettings.Button5Setting;
                ButtonSettingList[5] = recvSettings.Button6Setting;

                //LED色
                Color = (LibParam.LedColor)recvSettings.LedColor;
                //LED色の輝度
                Luminance = (LibParam.eLuminance)recvSettings.LedLuminance;
                //LEDインジケーター
                IndicatorEnable = recvSettings.LedIndiIndicator;
                //LEDロゴ
                LogoEnable = recvSettings.LedLogo;

                //DPI組み合わせ
                dpiSettingEnable[0] = recvSettings.IsSetting1Enabled;
                dpiSettingValue[0] = recvSettings.DpiSetting1;
                dpiSettingEnable[1] = recvSettings.IsSetting2Enabled;
                dpiSettingValue[1] = recvSettings.DpiSetting2;
                dpiSettingEnable[2] = recvSettings.IsSetting3Enabled;
                dpiSettingValue[2] = recvSettings.DpiSetting3;
                dpiSettingEnable[3] = recvSettings.IsSetting4Enabled;
                dpiSettingValue[3] = recvSettings.DpiSetting4;
                // Enum fields are cast from the raw received values with no range check.
                DpiSelected = (LibParam.DpiSettingNo)recvSettings.SelectedSetting;

                LiftOffDistance = (LibParam.LoD)recvSettings.LiftOffDistance;
                ReportDiscriptor = (LibParam.ReportDiscriptor)recvSettings.ReportDiscriptor;
                //カスタムキー設定値取得
                CustomKeyList[0].Code = LibParam.ButtonNo.Button3;
                CustomKeyList[0].Modifier = recvSettings.Button3CustomKeyModifier;
                CustomKeyList[0].KeyCode = recvSettings.Button3CustomKeyCode;
                CustomKeyList[1].Code = LibParam.ButtonNo.Button4;
                CustomKeyList[1].Modifier = recvSettings.Button4CustomKeyModifier;
                CustomKeyList[1].KeyCode = recvSettings.Button4CustomKeyCode;
                CustomKeyList[2].Code = LibParam.ButtonNo.Button5;
                CustomKeyList[2].Modifier = recvSettings.Button5CustomKeyModifier;
                CustomKeyList[2].KeyCode = recvSettings.Button5CustomKeyCode;
                CustomKeyList[3].Code = LibParam.ButtonNo.Button6;
                CustomKeyList[3].Modifier = recvSettings.Button6CustomKeyModifier;
                CustomKeyList[3].KeyCode = recvSettings.Button6CustomKeyCode;

                //初回(product_cls_info.xmlから値設定時のみ)
                if (this.mouseSetting_Initialized == true)
                {
                    // The flag is set by CMD_FactorySetting. The first successful read after a
                    // reset only clears the flag, so reset values do not reach the backup; every
                    // other successful read refreshes the backup.
                    this.mouseSetting_Initialized = false;
                }
                else
                {
                    //設定値をバックアップ
                    MouseSetting_Backup();
                }
            }

            // Runs whether or not the read succeeded.
            HidWait();

            apprErr = apprErr2;
            return apprErr;
        }

        /// <summary>
        /// The setter drops null, so a stored path can be replaced but not cleared through this
        /// property; the getter returns the field as it is.
        /// </summary>
        public string hidPath
        {
            get
            {
                if (_hidPath != null)
                {
                    return _hidPath;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    _hidPath = value;
                }
            }
        }
        /// <summary>
        /// Same pattern as hidPath: null assignments are ignored.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                if (this._ModelNumber != null)
                {
                    return this._ModelNumber;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    this._ModelNumber = value;
                }
            }
        }
        public string FirmwareVersion
        {
            get
            {
                if (this._FirmwareVersion != null)
                {
                    return this._FirmwareVersion;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    this._FirmwareVersion = value;
                }
            }
        }
        public string FirmwareVersionCompare
        {
            get
            {
                if (this._FirmwareVersionCompare != null)
                {
                    return this._FirmwareVersionCompare;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    this._FirmwareVersionCompare = value;
                }
            }
        }
        /// <summary>
        /// _ProfileExt starts empty in the constructor and is replaced by LoadProfile.
        /// </summary>
        public string ProfileExt
        {
            get
            {
                if (this._ProfileExt != null)
                {
                    return this._ProfileExt;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    this._ProfileExt = value;
                }
            }
        }
        /// <summary>
        /// LoadProfile sets this from the profile name; a null name leaves the previous value in
        /// place.
        /// </summary>
        public string ModelName
        {
            get
            {
                if (this._ModelName != null)
                {
                    return this._ModelName;
                }
                return null;
            }
            set
            {
                if (null != value)
                {
                    this._ModelName = value;
                }
            }
        }

        /// <summary>
        /// Returns null for a null key or before a profile's images have loaded. A key missing from
        /// the dictionary makes the indexer throw KeyNotFoundException.
        /// </summary>
        public BitmapImage TabBodyImage(string key)
        {
            if (key == null)
                return null;
            if (_tabBodyImages == null)
                return null;
            return _tabBodyImages[key];
        }

        /// <summary>
        /// Treats a null or empty firmware version as supported. Otherwise the text after the first
        /// dot is compared with "10" as a string, not a number. "1.05" yields "05", which sorts
        /// below "10", so the result is false; "1.12" yields "12" and "1.9" yields "9", both
        /// sorting above "10", so the result is true. A version without a dot throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool IsSupportedCustomKeySetting
        {
            get
            {
                // rev1.0以降は対応
                if (!string.IsNullOrEmpty(_FirmwareVersion))
                {
                    string[] _tmpFwVerStr = _FirmwareVersion.Split('.');
                    if (string.Compare(_tmpFwVerStr[1], "10", true) < 0)
                    { return false; }
                }
                return true;
            }
        }
    }
}
