using System;

namespace SelviRen
{
    /// <summary>
    /// マウスのコマンド (MouseEntry の基底)
    /// </summary>
    public class ObrarixMouse : ObrarixDevice
    {
        public const byte CMDC_GETMOUSESETTINGS = 0xA0;
        public const byte CMDC_SETBTN12 = 0xA1;
        public const byte CMDC_SETBTNFUNC = 0xA2;
        public const byte CMDC_SETCUSTOMKEYS = 0xA3;
        public const byte CMDC_SETLED = 0xA4;
        public const byte CMDC_SETSENSORDPI = 0xA5;
        public const byte CMDC_SETSENSORLOD = 0xA6;

        // CMD_GetMouseSettings の応答: buttons 1-6, LED colour, luminance, indicator, logo,
        // four DPI settings of (enable, DPI high byte, DPI low byte), selected setting,
        // lift-off distance, report descriptor, then with custom keys (modifier, key code) for
        // buttons 3-6.
        public const int RMS_BUTTON = 0;
        public const int RMS_LED_COLOR = 6;
        public const int RMS_LED_LUMINANCE = 7;
        public const int RMS_LED_INDICATOR = 8;
        public const int RMS_LED_LOGO = 9;
        public const int RMS_DPI = 10;
        public const int RMS_SELECTED = 22;
        public const int RMS_LOD = 23;
        public const int RMS_REPORT = 24;
        public const int RMS_CUSTOM_KEY = 25;
        public const int RMS_LENGTH = 25;
        public const int RMS_LENGTH_CUSTOM_KEY = 33;

        /// <summary>
        /// マウス本体の設定値
        /// </summary>
        public class RmSettings
        {
            public byte Button1Setting;
            public byte Button2Setting;
            public byte Button3Setting;
            public byte Button4Setting;
            public byte Button5Setting;
            public byte Button6Setting;
            public byte LedColor;
            public byte LedLuminance;
            public byte LedIndiIndicator;
            public byte LedLogo;
            public byte IsSetting1Enabled;
            public int DpiSetting1;
            public byte IsSetting2Enabled;
            public int DpiSetting2;
            public byte IsSetting3Enabled;
            public int DpiSetting3;
            public byte IsSetting4Enabled;
            public int DpiSetting4;
            public byte SelectedSetting;
            public byte LiftOffDistance;
            public byte ReportDiscriptor;
            public byte Button3CustomKeyModifier;
            public byte Button3CustomKeyCode;
            public byte Button4CustomKeyModifier;
            public byte Button4CustomKeyCode;
            public byte Button5CustomKeyModifier;
            public byte Button5CustomKeyCode;
            public byte Button6CustomKeyModifier;
            public byte Button6CustomKeyCode;
        }

        #region "マウス操作（デバイス操作）"
        /// <summary>
        /// マウスオープン処理
        /// </summary>
        public LibParam.AppError RmOpen(string path)
        {
            RmClose();

            LibParam.AppError ret = base.HidOpen(path);
            if (LibParam.AppError.NoError == ret)
            {
                // タイムラグのある応答データを除去する
                Byte[] rdata = new Byte[RSZ_TOTAL];
                while (HidRead(rdata) == LibParam.AppError.NoError)
                {
                }

                // マウスオープン通知
                ret = CMD_StartEnd(eAppStEd.App_Start);
            }

            return ret;
        }

        /// <summary>
        /// マウスクローズ処理
        /// </summary>
        public LibParam.AppError RmClose()
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            if (HidIsOpened())
            {
                // マウスクローズ通知
                ret = CMD_StartEnd(eAppStEd.App_End);
            }
            base.HidClose();

            return ret;
        }

        /// <summary>
        /// マウスバージョン情報の取得
        /// </summary>
        public LibParam.AppError RmGetMouseInfo(string path, out string ModelNumber, out string FirmwareVersion, out string FirmwareVersionCmp)
        {
            return RdGetDeviceInfo(path, out ModelNumber, out FirmwareVersion, out FirmwareVersionCmp);
        }
        #endregion

        #region "コマンド処理"
        /// <summary>
        /// マウス本体の設定値をすべて取得
        /// </summary>
        public LibParam.AppError CMD_GetMouseSettings(out RmSettings settings, bool withCustomKey)
        {
            settings = new RmSettings();
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_GETMOUSESETTINGS, 0x01);
            sdata[SDO_DAT_1] = (Byte)(withCustomKey ? 1 : 0);

            Byte[] rdata;
            LibParam.AppError ret = ObraRixIoControl("CMD_GetMouseSettings", sdata, out rdata, withCustomKey ? RMS_LENGTH_CUSTOM_KEY : RMS_LENGTH);
            if (ret == LibParam.AppError.NoError)
            {
                int d = RDO_DAT;
                settings.Button1Setting = rdata[d + RMS_BUTTON + 0];
                settings.Button2Setting = rdata[d + RMS_BUTTON + 1];
                settings.Button3Setting = rdata[d + RMS_BUTTON + 2];
                settings.Button4Setting = rdata[d + RMS_BUTTON + 3];
                settings.Button5Setting = rdata[d + RMS_BUTTON + 4];
                settings.Button6Setting = rdata[d + RMS_BUTTON + 5];
                settings.LedColor = rdata[d + RMS_LED_COLOR];
                settings.LedLuminance = rdata[d + RMS_LED_LUMINANCE];
                settings.LedIndiIndicator = rdata[d + RMS_LED_INDICATOR];
                settings.LedLogo = rdata[d + RMS_LED_LOGO];
                settings.IsSetting1Enabled = rdata[d + RMS_DPI + 0];
                settings.DpiSetting1 = (rdata[d + RMS_DPI + 1] << 8) + rdata[d + RMS_DPI + 2];
                settings.IsSetting2Enabled = rdata[d + RMS_DPI + 3];
                settings.DpiSetting2 = (rdata[d + RMS_DPI + 4] << 8) + rdata[d + RMS_DPI + 5];
                settings.IsSetting3Enabled = rdata[d + RMS_DPI + 6];
                settings.DpiSetting3 = (rdata[d + RMS_DPI + 7] << 8) + rdata[d + RMS_DPI + 8];
                settings.IsSetting4Enabled = rdata[d + RMS_DPI + 9];
                settings.DpiSetting4 = (rdata[d + RMS_DPI + 10] << 8) + rdata[d + RMS_DPI + 11];
                settings.SelectedSetting = rdata[d + RMS_SELECTED];
                settings.LiftOffDistance = rdata[d + RMS_LOD];
                settings.ReportDiscriptor = rdata[d + RMS_REPORT];
                if (withCustomKey)
                {
                    settings.Button3CustomKeyModifier = rdata[d + RMS_CUSTOM_KEY + 0];
                    settings.Button3CustomKeyCode = rdata[d + RMS_CUSTOM_KEY + 1];
                    settings.Button4CustomKeyModifier = rdata[d + RMS_CUSTOM_KEY + 2];
                    settings.Button4CustomKeyCode = rdata[d + RMS_CUSTOM_KEY + 3];
                    settings.Button5CustomKeyModifier = rdata[d + RMS_CUSTOM_KEY + 4];
                    settings.Button5CustomKeyCode = rdata[d + RMS_CUSTOM_KEY + 5];
                    settings.Button6CustomKeyModifier = rdata[d + RMS_CUSTOM_KEY + 6];
                    settings.Button6CustomKeyCode = rdata[d + RMS_CUSTOM_KEY + 7];
                }
            }
            return ret;
        }

        /// <summary>
        /// ボタン1,2の変更可否設定
        /// </summary>
        public LibParam.AppError CMD_SetBtn12Setting(int setting)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETBTN12, 0x01);
            sdata[SDO_DAT_1] = (Byte)setting;
            return ObraRixIoControl("CMD_SetBtn12Setting", sdata);
        }

        /// <summary>
        /// ボタン機能設定
        /// </summary>
        public LibParam.AppError CMD_SetBtnFuncSetting(int button, int function)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETBTNFUNC, 0x02);
            sdata[SDO_DAT_1] = (Byte)button;
            sdata[SDO_DAT_2] = (Byte)function;
            return ObraRixIoControl("CMD_SetBtnFuncSetting", sdata);
        }

        /// <summary>
        /// カスタムキー設定
        /// </summary>
        public LibParam.AppError CMD_SetCustomKeysSetting(int button, byte modifier, byte keyCode)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETCUSTOMKEYS, 0x03);
            sdata[SDO_DAT_1] = (Byte)button;
            sdata[SDO_DAT_2] = modifier;
            sdata[SDO_DAT_3] = keyCode;
            return ObraRixIoControl("CMD_SetCustomKeysSetting", sdata);
        }

        /// <summary>
        /// LED設定
        /// </summary>
        public LibParam.AppError CMD_SetLedSetting(int color, int luminance, byte indicator, byte logo)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETLED, 0x04);
            sdata[SDO_DAT_1] = (Byte)color;
            sdata[SDO_DAT_2] = (Byte)luminance;
            sdata[SDO_DAT_3] = indicator;
            sdata[SDO_DAT_4] = logo;
            return ObraRixIoControl("CMD_SetLedSetting", sdata);
        }

        /// <summary>
        /// センサーDPI設定
        /// </summary>
        public LibParam.AppError CMD_SetSensorDpiSetting(int settingNo, byte enable, int dpi)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETSENSORDPI, 0x04);
            sdata[SDO_DAT_1] = (Byte)settingNo;
            sdata[SDO_DAT_2] = enable;
            sdata[SDO_DAT_3] = (Byte)((dpi >> 8) & 0xFF);
            sdata[SDO_DAT_4] = (Byte)(dpi & 0xFF);
            return ObraRixIoControl("CMD_SetSensorDpiSetting", sdata);
        }

        /// <summary>
        /// センサーリフトオフディスタンス設定
        /// </summary>
        public LibParam.AppError CMD_SetSensorLodSetting(int lod)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_SETSENSORLOD, 0x01);
            sdata[SDO_DAT_1] = (Byte)lod;
            return ObraRixIoControl("CMD_SetSensorLodSetting", sdata);
        }
        #endregion
    }
}
