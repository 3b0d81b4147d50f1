/*
 * Drives a HID keyboard through fixed-layout command packets. Each command method checks that the
 * HID handle inherited from ObrarixDevice is open, then fills a new SSZ_TOTAL-byte buffer with a
 * zero head byte, two SIG_SEND signature bytes, a command code, a flag byte, a length and data. It
 * passes that buffer to ObraRixIoControl, which returns an AppError and, for queries, the reply
 * packets. RkOpen and RkClose frame a session by sending start and end notices around the HID open
 * and close, so RkOpen must succeed before the CMD_ methods do anything. Tables of 128 entries are
 * split across several packets whose flag bytes mark first, middle or last plus a sequence number,
 * and replies are rebuilt by dividing the key index by the per-packet count.
 */
namespace SelviRen
{
    using System;


    using System.Windows;
    using System.Windows.Media;
    using System.Linq;

    /// <summary>
    /// Builds on the HID handle, buffer sizes, offsets (SDO_ for send, RDO_ for reply), signature
    /// and flag constants, and the ObraRixIoControl exchange from ObrarixDevice. Every command
    /// method here builds its packet in the same field order, so a new command should copy that
    /// layout.
    /// </summary>
    public class ObrarixKeyboard : ObrarixDevice
    {


        #region "キーボード操作（デバイス操作）"
        /// <summary>
        /// キーボードオープン処理
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public LibParam.AppError RkOpen(string path)
        {
            // ①初回オープンした時、最初の通信でキーボードがエラーを返すため、
            // ここでキーボードをクローズしておく
            RkClose();

            // HIDオープン
            LibParam.AppError ret = base.HidOpen(path);
            // If the HID open fails, its error is returned as is, and neither the drain nor the
            // start notice is attempted.
            if (LibParam.AppError.NoError == ret)
            {
                // タイムラグのある応答データを除去する(保険処理)
                Byte[] rdata = new Byte[RSZ_TOTAL];
                // Reads and discards reply data until HidRead stops returning NoError, so late
                // replies from earlier traffic are not taken as the answer to the start notice
                // sent next.
                while (HidRead(rdata) == LibParam.AppError.NoError)
                {
                }

                // キーボードオープン通知
                ret = CMD_StartEnd(eAppStEd.App_Start);
            }

            // Returns the open error, or, after a successful open, the result of the App_Start
            // notice.
            return ret;
        }

        /// <summary>
        /// キーボードクローズ処理
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError RkClose()
        {
            // Stays NoError when the handle was not open, so closing an already closed keyboard
            // reports success.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // The App_End notice is sent only while the handle is open; the base HidClose below
            // runs in every case.
            if (HidIsOpened())
            {
                // キーボードクローズ通知
                ret = CMD_StartEnd(eAppStEd.App_End);
            }

            // キーボードクローズ
            base.HidClose();

            // The result is that of the end notice, so a failed notice is reported even though
            // HidClose has already been called.
            return ret;
        }

        /// <summary>
        /// キーボードバージョン情報の取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="ModelNumber"></param>
        /// <param name="FirmwareVersion"></param>
        /// <param name="FirmwareVersionCmp"></param>
        /// <returns></returns>
        public LibParam.AppError RkGetKeyBoardInfo(string path, out string ModelNumber, out string FirmwareVersion, out string FirmwareVersionCmp)
        {
            // The out strings are set first so that callers get defined values when the open
            // fails; on success CMD_GetDeviceInfo assigns them again.
            ModelNumber = "";
            FirmwareVersion = "";
            FirmwareVersionCmp = "";
            // ①初回オープンした時、最初の通信でキーボードがエラーを返すため、
            // ここでキーボードをクローズしておく
            HidClose();

            // HIDオープン
            LibParam.AppError ret = base.HidOpen(path);
            // Unlike RkOpen, this path calls HidClose directly rather than RkClose, so no App_End
            // notice is sent beforehand and no App_Start notice follows the open.
            if (LibParam.AppError.NoError == ret)
            {
                // タイムラグのある応答データを除去する(保険処理)
                Byte[] rdata = new Byte[RSZ_TOTAL];
                // Same drain as in RkOpen: pending reply data is read and dropped until a read no
                // longer succeeds, before the device-info query is sent.
                while (HidRead(rdata) == LibParam.AppError.NoError)
                {
                }

                // デバイス情報の取得
                ret = CMD_GetDeviceInfo(out ModelNumber, out FirmwareVersion, out FirmwareVersionCmp);
            }
            // The handle is closed whether or not the query succeeded, so this method leaves the
            // keyboard closed even if a session was open before the call.
            HidClose();

            // Returns the open error, or the device-info query result when the open succeeded.
            return ret;
        }
        #endregion

        /// <summary>
        /// Command codes written into the SDO_CMD byte. Each setter is paired with the getter one
        /// code above it, for example SETBRIGHT and GETBRIGHT.
        /// </summary>
        private static byte CMDC_SETONPOSALL = 0x20;
        private static byte CMDC_SETONPOS = 0x21;
        private static byte CMDC_GETONPOS = 0x22;
        private static byte CMDC_GETONPOSALL = 0x23;
        private static byte CMDC_SETLEDUSER = 0x40;
        private static byte CMDC_GETLEDUSER = 0x41;
        private static byte CMDC_SETBRIGHT = 0x42;
        private static byte CMDC_GETBRIGHT = 0x43;
        private static byte CMDC_SETINDICATOR = 0x44;
        private static byte CMDC_GETINDICATOR = 0x45;
        private static byte CMDC_STOPSPEFFECT = 0x60;
        private static byte CMDC_RAINBOWWAVE = 0x61;
        private static byte CMDC_KEYDOWN = 0x62;
        private static byte CMDC_KEYDOWNWHITE = 0x63;
        private static byte CMDC_SHOOTINGSTAR = 0x64;
        private static byte CMDC_GETSHOOTINGSTARINFO = 0x65;
        private static byte CMDC_DEMOMODE = 0x66;
        private static byte CMDC_EFFCT_RANDOMMODE = 0x67;
        private static byte CMDC_EFFCT_COLORBAR = 0x68;
        private static byte CMDC_STOPLEDLIGHT = 0x69;
        private static byte CMDC_SETKEYLOCK = 0x80;
        private static byte CMDC_GETKEYLOCK = 0x81;
        private static byte CMDC_SETKEYLOCKENA = 0x82;
        private static byte CMDC_GETKEYLOCKENA = 0x83;
        private static byte CMDC_SETCODECHG = 0x84;
        private static byte CMDC_GETCODECHG = 0x85;
        /// <summary>
        /// Bits ORed into the flag byte of the multi-packet setters and CMD_SetIndicatorLed: 0x00
        /// leaves the flag unchanged when ledReflection is true, 0x20 is set when it is false.
        /// </summary>
        private static byte SRF_LED_REFLECT = 0x00;
        private static byte SRF_LED_NOT_INDICATE = 0x20;

        /// <summary>
        /// キーのオン位置
        /// </summary>
        public enum eOnPos
        {
            /// <summary>
            /// Positions are numbered from zero in steps of one, matching the 0, 1 and 2 level
            /// bytes the on-position commands send and read.
            /// </summary>
            Pos1_5mm = 0,               // 1.5mm
            Pos2_2mm = 1,               // 2.2mm
            Pos3_0mm = 2,               // 3.0mm

            /// <summary>
            /// Counts the positions listed above, so it equals 3 and is not itself a position.
            /// </summary>
            OnPosMax,                   // 3
        }

        /// <summary>
        /// キーロック設定
        /// </summary>
        public enum eKeyLockEna
        {
            /// <summary>
            /// The enum value is cast to a byte for the SETKEYLOCKENA payload and compared against
            /// the GETKEYLOCKENA reply byte, so these numbers are what goes over the wire.
            /// </summary>
            KeyLock_Disable = 0,        // キーロック状態を反映しない(あらゆるキーコードを通知)
            KeyLock_Enable = 1,         // キーロック状態を反映する
        }

        /// <summary>
        /// キーコード編集設定
        /// </summary>
        public enum eKeyChg
        {
            /// <summary>
            /// Cast to a byte for SETCODECHG and compared with the GETCODECHG reply byte, so 0 and
            /// 1 are the values the keyboard sees.
            /// </summary>
            Key_NoChg = 0,              // キーコード編集状態を無効にする
            Key_Chg = 1,                // キーコード編集状態を有効にする
        }

        #region "コマンド処理"
        /// <summary>
        /// 輝度設定(0: 通常, 1: 明, 2: 暗, 3: 消灯)
        /// </summary>
        /// <param name="Brightness"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetBright(int Brightness)
        {
            // When the handle is not open, no packet is sent and NoError is returned. Compare
            // CMD_SetOnPos_AllKey, which reports BadDevice instead.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // A new zeroed buffer is made per call, so bytes past the payload are always zero.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                // Both signature bytes carry the same SIG_SEND value.
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SETBRIGHT;
                // Single-packet command: the flag marks it as not part of a continued sequence.
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // One payload byte, the brightness level.
                sdata[SDO_LEN] = 0x01;
                // No range check is made here. The cast keeps only the low 8 bits, so 257 would be
                // sent as 1.
                sdata[SDO_DAT_1] = (Byte)Brightness;

                // The two-argument form returns only a status; the first argument is the method
                // name.
                ret = ObraRixIoControl("CMD_SetBright", sdata);

            }

            // NoError either when the packet was sent successfully or when nothing was sent
            // because the handle was closed.
            return ret;
        }

        /// <summary>
        /// 輝度設定取得(0: 通常, 1: 明, 2: 暗, 3: 消灯)
        /// </summary>
        /// <param name="Brightness"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetBright(out int Brightness)
        {
            // Starts at NoError, so a closed handle returns NoError with Brightness left at 0.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // Brightness is 0 unless a reply is read successfully.
            Brightness = 0;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // A query carries no payload, so only the header fields are filled and the length
                // is SSZ_ZERO.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETBRIGHT;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // No payload length for a pure query.
                sdata[SDO_LEN] = SSZ_ZERO;

                // Filled by ObraRixIoControl with the reply packet.
                Byte[] rdata;

                // The four-argument form takes the expected reply data length, here 1 byte, and
                // hands back the reply buffer.
                ret = ObraRixIoControl("CMD_GetBright", sdata, out rdata, 1);
                // The reply is read only on success, so rdata is not touched after a failed
                // exchange.
                if (ret == LibParam.AppError.NoError)
                {
                    // The single data byte of the reply is returned as the brightness level
                    // without mapping.
                    Brightness = rdata[RDO_DAT];
                }
            }

            return ret;
        }

        /// <summary>
        /// 演出情報停止
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_StopEffect()
        {
            // Like the other no-payload effect commands, this sends nothing and returns NoError
            // when the handle is closed.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // The packet carries only the STOPSPEFFECT command code, with zero payload length.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_STOPSPEFFECT;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                // Only the status comes back. No reply data is requested.
                ret = ObraRixIoControl("CMD_StopEffect", sdata);
            }

            // NoError when the handle was closed, otherwise the exchange result.
            return ret;
        }

        /// <summary>
        /// LED消灯
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_StopLedLight()
        {
            // Same behaviour on a closed handle: nothing is sent and NoError is returned.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Fresh zeroed buffer, header only.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_STOPLEDLIGHT;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;
                // Sends the STOPLEDLIGHT command with no payload.
                ret = ObraRixIoControl("CMD_StopLedLight", sdata);
            }

            // Exchange status, or NoError if the handle was closed.
            return ret;
        }

        /// <summary>
        /// 演出情報レインボーウェーブ
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectRainbowWave()
        {
            // Returns NoError without sending when the handle is closed.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Header-only packet with the RAINBOWWAVE code.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                //RainbowWave
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_RAINBOWWAVE;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                // Starts the effect with one packet; no reply data is read.
                ret = ObraRixIoControl("CMD_EffectRainbowWave", sdata);
            }

            // Exchange status, or NoError when nothing was sent.
            return ret;
        }

        /// <summary>
        /// ユーザーLED個別設定状態の取得
        /// ※各キートップのLEDカラー情報
        /// </summary>
        /// <param name="UserMode"></param>
        /// <param name="ColorList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetUserLedSetting(int UserMode, out Color[] ColorList)
        {
            #region "処理概要"
            /* CMDC_GETLEDUSER パラメータ作成
             * [6]:1byte: パターン設定
             *
             *  < レスポンス処理 >
             *  0 : 正常終了 
             *  1 : ハードエラー
             *  2 : プロトコル種類エラー
             *  3 : 指定項目エラー
             *  4 : パラメータ不正
             *  5 : キーボード情報取得エラー
             *
             *  [8]-[64] : 57byte : ユーザーパターンLED設定１（19個)
             *  [66]-[122]: 57byte: ユーザーパターンLED設定２（19個)
             *  [124]-[180]: 57byte: ユーザーパターンLED設定３（19個)
             *  [182]-[238]: 57byte: ユーザーパターンLED設定４（19個)
             *  [240]-[296]: 57byte: ユーザーパターンLED設定５（19個)
             *  [298]-[354]: 57byte: ユーザーパターンLED設定６（19個)
             *  [356]-[397]: 42byte: ユーザーパターンLED設定７（14個)
             */
            #endregion

            LibParam.AppError ret = LibParam.AppError.NoError;
            // Sized for 128 keys and filled only after a successful exchange; on failure the
            // caller gets an empty array instead.
            Color[] TempColorList = new Color[128];

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One request packet asks for the whole table, and the keyboard answers with seven
                // reply packets.
                Byte[] sdata = new Byte[SSZ_TOTAL];
                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETLEDUSER;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = 1;
                // The device numbers user modes from one, so UserMode 0 is sent as 1 and UserMode
                // 2 as 3.
                sdata[SDO_DAT_1] = (Byte)(UserMode + 1);

                Byte[][] rdata;

                // Seven reply packets are expected: six of 57 bytes (19 keys × RGB) and one of 42
                // bytes (14 keys × RGB). That is 6 × 19 + 14 = 128 keys.
                ret = ObraRixIoControl("CMD_GetUserLedSetting", sdata, out rdata,
                    new int[] { (19 * 3), (19 * 3), (19 * 3), (19 * 3), (19 * 3), (19 * 3), (14 * 3) });

                // The loop condition includes the status, so no reply packet is indexed when the
                // exchange failed.
                for (int i = 0; i < 128 && (LibParam.AppError.NoError == ret); i++)
                {
                    // Key i is in packet i / 19, at colour slot i % 19, three bytes per slot. For
                    // i = 40 that is packet 2, bytes RDO_DAT + 3 to RDO_DAT + 5.
                    Byte sr = rdata[(i / 19)][RDO_DAT + (i % 19) * 3];
                    Byte sg = rdata[(i / 19)][RDO_DAT + (i % 19) * 3 + 1];
                    Byte sb = rdata[(i / 19)][RDO_DAT + (i % 19) * 3 + 2];
                    // An all-zero RGB triple is returned as a fully transparent colour (alpha 0).
                    // Every other triple becomes an opaque colour.
                    if ((sr == 0) && (sg == 0) && (sb == 0))
                    {
                        //Transparent
                        TempColorList[i] = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
                    }
                    else
                    {
                        // FromRgb gives an opaque colour with alpha 255.
                        TempColorList[i] = Color.FromRgb(sr, sg, sb);
                    }
                }
            }

            // The list is handed out only on success. A closed handle leaves ret at NoError and so
            // returns the 128-entry array with every entry at its default colour value.
            ColorList = (ret == LibParam.AppError.NoError) ? TempColorList : new Color[0];

            return ret;
        }

        /// <summary>
        /// ユーザーLED個別設定状態の取得
        /// ※位置インジケーターも兼ねる(SP)
        /// </summary>
        /// <param name="UserMode"></param>
        /// <param name="ColorList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetIndicatorLed(int UserMode, out Color[] ColorList)
        {
            // A closed handle returns NoError with an empty list.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Starts empty. Its size is set from the reply length once a reply arrives.
            Color[] TempColorList = new Color[0];

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Single request packet carrying the user mode byte.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETINDICATOR;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = 1;
                // User modes are one-based on the device: 0 is sent as 1.
                sdata[SDO_DAT_1] = (Byte)(UserMode + 1);

                Byte[] rdata;

                // Expects 12 data bytes in reply, room for four RGB colours.
                ret = ObraRixIoControl("CMD_GetIndicatorLed", sdata, out rdata, (4 * 3));

                if (ret == LibParam.AppError.NoError)
                {
                    // The colour count comes from the reply length byte, not from the request. 12
                    // gives 4, and integer division drops a remainder, so 13 would also give 4.
                    int cnt = rdata[RDO_LEN] / 3;
                    TempColorList = new Color[cnt];

                    // Each colour takes three consecutive bytes from RDO_DAT.
                    for (int i = 0; i < cnt; i++)
                    {
                        Byte sr = rdata[RDO_DAT + i * 3];
                        Byte sg = rdata[RDO_DAT + i * 3 + 1];
                        Byte sb = rdata[RDO_DAT + i * 3 + 2];
                        // As in CMD_GetUserLedSetting, black is reported as transparent rather
                        // than as opaque black.
                        if ((sr == 0) && (sg == 0) && (sb == 0))
                        {
                            //Transparent
                            TempColorList[i] = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
                        }
                        else
                        {
                            TempColorList[i] = Color.FromRgb(sr, sg, sb);
                        }
                    }
                }
            }

            // On any failure the caller receives an empty array, never a partial list.
            ColorList = (ret == LibParam.AppError.NoError) ? TempColorList : new Color[0];

            return ret;
        }

        /// <summary>
        /// ユーザーLED個別設定状態の変更
        /// </summary>
        /// <param name="UserMode"></param>
        /// <param name="ColorList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetUserLedSetting(int UserMode, Color[] ColorList, bool ledReflection)
        {
            #region "処理概要"
            /* CMDC_SETLEDUSER パラメータ作成
             * [6]:1byte: パターン設定
             *  [8]-[64] : 57byte : ユーザーパターンLED設定１（19個)
             *  [66]-[122]: 57byte: ユーザーパターンLED設定２（19個)
             *  [124]-[180]: 57byte: ユーザーパターンLED設定３（19個)
             *  [182]-[238]: 57byte: ユーザーパターンLED設定４（19個)
             *  [240]-[296]: 57byte: ユーザーパターンLED設定５（19個)
             *  [298]-[354]: 57byte: ユーザーパターンLED設定６（19個)
             *  [356]-[398]: 43byte: ユーザーパターンLED設定７（14個)
             */
            #endregion

            LibParam.AppError ret = LibParam.AppError.NoError;

            // 個数の確認
            if (Enumerable.Count(ColorList) != 128)
            {
                // The length is checked before the open state, so a wrong-sized list gives
                // BadParam even on a closed handle. A null list makes Enumerable.Count throw
                // ArgumentNullException.
                ret = LibParam.AppError.BadParam;
                return ret;
            }

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One buffer is reused for all seven packets. Each step rewrites the header, flag,
                // length, mode byte and colour bytes.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // Sending stops at the first failed packet: later packets are not sent and that
                // failure is returned.
                for (int step = 0; step < 7 && (LibParam.AppError.NoError == ret); step++)
                {
                    // パケットの作成
                    sdata[SDO_HEAD] = 0;
                    sdata[SDO_SIG_L] = SIG_SEND;
                    sdata[SDO_SIG_H] = SIG_SEND;
                    sdata[SDO_CMD] = CMDC_SETLEDUSER;
                    // The flag base marks the first packet (step 0), the last (step 6) or one in
                    // between.
                    sdata[SDO_FLG] = (step == 0) ? SRF_CONTINUE_1ST : (step == 6) ? SRF_CONTINUE_END : SRF_CONTINUE_PRG;
                    // The packet number, 1 to 7, is added to the base. With step = 3 the flag is
                    // SRF_CONTINUE_PRG + 4.
                    sdata[SDO_FLG] += (Byte)(step + 1);
                    // Applied after the sequence number: when ledReflection is false the 0x20 bit
                    // is set, and when true the flag is unchanged.
                    sdata[SDO_FLG] |= ledReflection ? SRF_LED_REFLECT : SRF_LED_NOT_INDICATE;
                    // The length includes the mode byte. 0x3A = 58 = 1 + 57 (19 colours × 3), and
                    // the last packet 0x2B = 43 = 1 + 42 (14 colours × 3).
                    sdata[SDO_LEN] = (Byte)((step == 6) ? 0x2B : 0x3A);
                    // The mode byte is repeated in every packet, one-based like the getter:
                    // UserMode 1 is sent as 2.
                    sdata[SDO_DAT_1] = (Byte)(UserMode + 1);

                    // Offset within the colour bytes that follow the mode byte.
                    int cnt = 0;
                    // Runs until LEN − 1 bytes are written (the mode byte excluded), advancing by
                    // three per colour: 57 bytes for full packets, 42 for the last.
                    while (cnt < (sdata[SDO_LEN] - 1))
                    {
                        // Maps the packet and slot to a key index. Step 6, cnt 39 gives 6 × 19 +
                        // 13 = 127, the final key.
                        int clnum = step * 19 + cnt / 3;
                        // Only R, G and B are sent. The alpha channel is dropped, so a transparent
                        // colour goes out as its RGB values.
                        sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].R;
                        sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].G;
                        sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].B;
                    }

                    // Each packet is sent as soon as it is built. There is no reply data to read.
                    ret = ObraRixIoControl("CMD_SetUserLedSetting", sdata);
                }
            }

            // NoError if all seven packets succeeded, or if nothing was sent because the handle
            // was closed.
            return ret;
        }

        /// <summary>
        /// キーのオン位置変更
        /// ※全キー共通
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetOnPos_AllKey(LibParam.ApcLevel level)
        {
            // Unlike the simpler setters, a closed handle is reported as BadDevice rather than
            // silently succeeding.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Holds the device level byte chosen by the switch below.
            Byte send_level = 0;

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            // 引数の確認
            if ((LibParam.AppError.NoError == ret))
            {
                // Maps High, Middle and Low to device bytes 0, 1 and 2. None or any other value
                // yields BadParam and nothing is sent.
                switch (level)
                {
                    case LibParam.ApcLevel.High:
                        send_level = 0;
                        break;
                    case LibParam.ApcLevel.Middle:
                        send_level = 1;
                        break;
                    case LibParam.ApcLevel.Low:
                        send_level = 2;
                        break;
                    default:
                        ret = LibParam.AppError.BadParam;
                        break;
                }
            }

            if (LibParam.AppError.NoError == ret)
            {
                // Sent only when both the open check and the level check passed.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SETONPOSALL;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // One payload byte: the level applied to every key.
                sdata[SDO_LEN] = 0x01;
                sdata[SDO_DAT_1] = send_level;

                // Only the status is returned. The keyboard sends no data back for this command.
                ret = ObraRixIoControl("CMD_SetOnPos_AllKey", sdata);
            }

            // BadDevice, BadParam or the exchange result.
            return ret;
        }

        /// <summary>
        /// キーのオン位置変更
        /// ※キー個別
        /// </summary>
        /// <param name="levelList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetOnPos_Indi(LibParam.ApcLevel[] levelList, bool ledReflection)
        {
            // The count check comes first, so a list that is not exactly 128 long fails with
            // BadParam regardless of the handle.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // 個数の確認
            if (Enumerable.Count(levelList) != 128)
            {
                ret = LibParam.AppError.BadParam;
                return ret;
            }

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Reused across the three packets. Header, flag, length and level bytes are
                // rewritten each step.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // Three packets, stopping at the first failure.
                for (int step = 0; step < 3 && (LibParam.AppError.NoError == ret); step++)
                {
                    // パケットの作成
                    sdata[SDO_HEAD] = 0;
                    sdata[SDO_SIG_L] = SIG_SEND;
                    sdata[SDO_SIG_H] = SIG_SEND;
                    sdata[SDO_CMD] = CMDC_SETONPOS;
                    // First, middle and last markers for steps 0, 1 and 2.
                    sdata[SDO_FLG] = (step == 0) ? SRF_CONTINUE_1ST : (step == 2) ? SRF_CONTINUE_END : SRF_CONTINUE_PRG;
                    // Adds the packet number 1 to 3 to the flag base.
                    sdata[SDO_FLG] += (Byte)(step + 1);
                    // Sets the 0x20 bit when LED reflection is not wanted.
                    sdata[SDO_FLG] |= ledReflection ? SRF_LED_REFLECT : SRF_LED_NOT_INDICATE;
                    // 0x3B = 59 levels in each of the first two packets and 0x0A = 10 in the last:
                    // 59 + 59 + 10 = 128 keys.
                    sdata[SDO_LEN] = (Byte)((step == 2) ? 0x0A : 0x3B);

                    // There is no mode byte here, so all LEN payload bytes are levels, starting at
                    // SDO_DAT_1.
                    for (int cnt = 0; cnt < sdata[SDO_LEN]; cnt++)
                    {
                        // Defaults to 0 before the mapping below.
                        Byte send_level = 0;

                        // Key index for this byte. Step 1, cnt 0 gives key 59; step 2, cnt 9 gives
                        // key 127.
                        int clnum = step * 59 + cnt;
                        // High, Middle and Low become 0, 1 and 2. Any other value, such as None,
                        // is sent as 0, the same byte as High, with no BadParam.
                        send_level = (levelList[clnum] == LibParam.ApcLevel.High) ? (Byte)0 :
                            (levelList[clnum] == LibParam.ApcLevel.Middle) ? (Byte)1 :
                            (levelList[clnum] == LibParam.ApcLevel.Low) ? (Byte)2 :
                            (Byte)0;

                        sdata[SDO_DAT_1 + cnt] = send_level;
                    }

                    // Each packet is sent as soon as it is filled.
                    ret = ObraRixIoControl("CMD_SetOnPos_Indi", sdata);
                }

            }

            // NoError when all packets succeeded or when the handle was closed.
            return ret;
        }

        /// <summary>
        /// キーのオン位置取得
        /// ※キー個別
        /// </summary>
        /// <param name="LevelList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetOnPos(out LibParam.ApcLevel[] LevelList)
        {
            // Closed handles give BadDevice here, unlike CMD_SetOnPos_Indi.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Filled only on a successful read.
            LibParam.ApcLevel[] TempLevelList = new LibParam.ApcLevel[128];

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            if (LibParam.AppError.NoError == ret)
            {
                // A single request with no payload asks for all 128 levels.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETONPOS;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[][] rdata;

                // The reply arrives as three packets of 58, 58 and 12 bytes, which differs from
                // the 59/59/10 split the setter sends.
                ret = ObraRixIoControl("CMD_GetOnPos", sdata, out rdata, new int[] { 58, 58, 12 });

                // Key i is in packet i / 58 at offset i % 58. For i = 116 that is packet 2, offset
                // 0; for i = 127, packet 2, offset 11.
                for (int i = 0; i < 128; i++)
                {
                    Byte sr = rdata[(i / 58)][RDO_DAT + i % 58];
                    // Bytes 0, 1 and 2 map to High, Middle and Low, and any other byte is reported
                    // as Low.
                    TempLevelList[i] = (sr == 0x00) ? LibParam.ApcLevel.High :
                        (sr == 0x01) ? LibParam.ApcLevel.Middle :
                        (sr == 0x02) ? LibParam.ApcLevel.Low :
                        LibParam.ApcLevel.Low;
                }
            }
            // An empty array on failure, otherwise all 128 levels.
            LevelList = (ret == LibParam.AppError.NoError) ? TempLevelList : new LibParam.ApcLevel[0];

            return ret;

        }

        /// <summary>
        /// キーのオン位置取得
        /// ※全キー共通
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetOnPos_AllKey(out LibParam.ApcLevel level)
        {
            // A closed handle returns NoError with level left at None.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // None marks that no valid level was read.
            level = LibParam.ApcLevel.None;

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One request with no payload.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETONPOSALL;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[] rdata;

                // One reply data byte is expected.
                ret = ObraRixIoControl("CMD_GetOnPos_AllKey", sdata, out rdata, 1);

                if (ret == LibParam.AppError.NoError)
                {
                    // Bytes 0 to 2 map to High, Middle and Low. Anything else becomes None, unlike
                    // CMD_GetOnPos, which reports Low.
                    level = (rdata[RDO_DAT] == 0x00) ? LibParam.ApcLevel.High :
                        (rdata[RDO_DAT] == 0x01) ? LibParam.ApcLevel.Middle :
                        (rdata[RDO_DAT] == 0x02) ? LibParam.ApcLevel.Low :
                        LibParam.ApcLevel.None;
                }
            }

            // Exchange status, or NoError if the handle was closed.
            return ret;
        }

        /// <summary>
        /// キー単位の演出情報
        /// </summary>
        /// <param name="colorSelect"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectKeyDown(LibParam.ColorSelect colorSelect, Color color)
        {
            // Open and argument checks run in sequence, and each later step runs only if ret is
            // still NoError.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Colour-source byte set by the switch.
            Byte send_color = 0;

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            // 引数の確認
            if ((LibParam.AppError.NoError == ret))
            {
                // DirectSelect and user settings 1 to 3 become device bytes 0 to 3. Any other
                // selection gives BadParam.
                switch (colorSelect)
                {
                    case LibParam.ColorSelect.DirectSelect:
                        send_color = 0x00;
                        break;
                    case LibParam.ColorSelect.UserSetting1:
                        send_color = 0x01;
                        break;
                    case LibParam.ColorSelect.UserSetting2:
                        send_color = 0x02;
                        break;
                    case LibParam.ColorSelect.UserSetting3:
                        send_color = 0x03;
                        break;
                    default:
                        ret = LibParam.AppError.BadParam;
                        break;
                }
            }


            if (LibParam.AppError.NoError == ret)
            {
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_KEYDOWN;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // Four payload bytes: the colour source, then R, G and B.
                sdata[SDO_LEN] = 0x04;
                sdata[SDO_DAT_1] = send_color;
                // The RGB bytes are sent for every selection, including the user-setting ones,
                // unlike CMD_EffectShootingStar, which zeroes them.
                sdata[SDO_DAT_2] = color.R;
                sdata[SDO_DAT_3] = color.G;
                sdata[SDO_DAT_4] = color.B;

                // One packet. Only the status comes back.
                ret = ObraRixIoControl("CMD_EffectKeyDown", sdata);
            }

            // BadDevice, BadParam or the exchange result.
            return ret;
        }

        /// <summary>
        /// キー単位の演出情報(ホワイトモード)
        /// </summary>
        /// <param name="colorSelect"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectKeyDownWhite(LibParam.ColorSelect colorSelect, Color color)
        {
            // Same checks and payload as CMD_EffectKeyDown. Only the command code differs.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Colour-source byte, 0 to 3.
            Byte send_color = 0;

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            // 引数の確認
            if ((LibParam.AppError.NoError == ret))
            {
                // DirectSelect and user settings 1 to 3 map to 0 to 3. Other values give BadParam.
                switch (colorSelect)
                {
                    case LibParam.ColorSelect.DirectSelect:
                        send_color = 0x00;
                        break;
                    case LibParam.ColorSelect.UserSetting1:
                        send_color = 0x01;
                        break;
                    case LibParam.ColorSelect.UserSetting2:
                        send_color = 0x02;
                        break;
                    case LibParam.ColorSelect.UserSetting3:
                        send_color = 0x03;
                        break;
                    default:
                        ret = LibParam.AppError.BadParam;
                        break;
                }
            }

            if (LibParam.AppError.NoError == ret)
            {
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_KEYDOWNWHITE;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // Source byte plus RGB, four bytes in all.
                sdata[SDO_LEN] = 0x04;
                sdata[SDO_DAT_1] = send_color;
                sdata[SDO_DAT_2] = color.R;
                sdata[SDO_DAT_3] = color.G;
                sdata[SDO_DAT_4] = color.B;

                // Sent with the KEYDOWNWHITE code.
                ret = ObraRixIoControl("CMD_EffectKeyDownWhite", sdata);
            }

            // BadDevice, BadParam or the exchange result.
            return ret;
        }

        /// <summary>
        /// シューティングスター
        /// </summary>
        /// <param name="colorSelect"></param>
        /// <param name="ledInterval"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectShootingStar(LibParam.ColorSelect colorSelect, LibParam.LedInterval ledInterval, Color color)
        {
            // Checks run in order: open state, colour source, then interval range.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Colour-source byte, 0 to 3.
            Byte send_color = 0;

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            // 引数の確認
            if ((LibParam.AppError.NoError == ret))
            {
                // Same colour-source mapping as the key-down effects.
                switch (colorSelect)
                {
                    case LibParam.ColorSelect.DirectSelect:
                        send_color = 0x00;
                        break;
                    case LibParam.ColorSelect.UserSetting1:
                        send_color = 0x01;
                        break;
                    case LibParam.ColorSelect.UserSetting2:
                        send_color = 0x02;
                        break;
                    case LibParam.ColorSelect.UserSetting3:
                        send_color = 0x03;
                        break;
                    default:
                        ret = LibParam.AppError.BadParam;
                        break;
                }
            }

            // The interval's integer value must lie in 0 to 9 inclusive. A value of 10 or −1 gives
            // BadParam.
            if ((LibParam.AppError.NoError == ret) && (((int)ledInterval < 0)
                || (9 < (int)ledInterval)))
            {
                ret = LibParam.AppError.BadParam;
            }

            if (LibParam.AppError.NoError == ret)
            {
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SHOOTINGSTAR;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // Five payload bytes: source, interval, then three colour bytes.
                sdata[SDO_LEN] = 0x05;
                sdata[SDO_DAT_1] = send_color;
                // The interval goes out as its numeric enum value.
                sdata[SDO_DAT_2] = (Byte)ledInterval;
                // ダイレクト選択したときのみ設定
                if (colorSelect == LibParam.ColorSelect.DirectSelect)
                {
                    sdata[SDO_DAT_3] = color.R;
                    sdata[SDO_DAT_4] = color.G;
                    sdata[SDO_DAT_5] = color.B;
                }
                else
                {
                    sdata[SDO_DAT_3] = 0;
                    sdata[SDO_DAT_4] = 0;
                    sdata[SDO_DAT_5] = 0;
                }

                // One packet, status only.
                ret = ObraRixIoControl("CMD_EffectShootingStar", sdata);
            }

            // BadDevice, BadParam or the exchange result.
            return ret;
        }

        /// <summary>
        /// シューティングスターのタイムインターバル取得
        /// </summary>
        /// <param name="Interval"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetShootingInfo(out LibParam.LedInterval Interval)
        {
            // A closed handle returns NoError with the default interval.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Level5 is returned when the handle is closed or the read fails.
            Interval = LibParam.LedInterval.Level5;

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Header-only request.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETSHOOTINGSTARINFO;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[] rdata;

                // One reply byte is expected.
                ret = ObraRixIoControl("CMD_GetShootingInfo", sdata, out rdata, 1);

                if (ret == LibParam.AppError.NoError)
                {
                    // The reply byte is cast straight to LedInterval, with none of the 0 to 9
                    // range check that CMD_EffectShootingStar applies.
                    Interval = (LibParam.LedInterval)rdata[RDO_DAT];
                }
            }

            // Exchange status, or NoError if the handle was closed.
            return ret;
        }

        /// <summary>
        /// デモモードの起動
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectDemoMode()
        {
            // Returns NoError without sending when the handle is closed.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Header-only packet with the DEMOMODE code.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_DEMOMODE;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                // Status only. No reply data is requested.
                ret = ObraRixIoControl("CMD_EffectDemoMode", sdata);
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// ランダムカラーモードの起動
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectRandomMode()
        {
            // Nothing is sent on a closed handle, and NoError is returned.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Header-only packet with the EFFCT_RANDOMMODE code.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_EFFCT_RANDOMMODE;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                // Status only.
                ret = ObraRixIoControl("CMD_EffectRandomMode", sdata);
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// カラーバー起動
        /// </summary>
        /// <returns></returns>
        public LibParam.AppError CMD_EffectColorBar()
        {
            // Nothing is sent on a closed handle, and NoError is returned.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Header-only packet with the EFFCT_COLORBAR code.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_EFFCT_COLORBAR;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                // Status only.
                ret = ObraRixIoControl("CMD_EffectColorBar", sdata);
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// キーロック機能の有効/無効の指定
        /// </summary>
        /// <param name="KeyLockEnable"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetKeyLockEnable(LibParam.KeyLockFunction KeyLockEnable)
        {
            // A closed handle returns NoError without sending.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One payload byte holds the enable state.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SETKEYLOCKENA;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = 0x01;
                // Enable is sent as 1 (KeyLock_Enable). Every other KeyLockFunction value is sent
                // as 0 (KeyLock_Disable).
                sdata[SDO_DAT_1] = (Byte)((KeyLockEnable == LibParam.KeyLockFunction.Enable) ? eKeyLockEna.KeyLock_Enable : eKeyLockEna.KeyLock_Disable);

                // Status only.
                ret = ObraRixIoControl("CMD_SetKeyLockEnable", sdata);
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// キーロック機能の有効/無効の取得
        /// </summary>
        /// <param name="KeyLockEnable"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetKeyLockEnable(out LibParam.KeyLockFunction KeyLockEnable)
        {
            // A closed handle returns NoError with the state left at Disable.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // Disable until a reply says otherwise.
            KeyLockEnable = LibParam.KeyLockFunction.Disable;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETKEYLOCKENA;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[] rdata;

                // One reply byte is expected.
                ret = ObraRixIoControl("CMD_GetKeyLockEnable", sdata, out rdata, 1);

                if (ret == LibParam.AppError.NoError)
                {
                    // Reply 1 gives Enable, and 0 or any unknown byte gives Disable.
                    KeyLockEnable = rdata[RDO_DAT] == (Byte)eKeyLockEna.KeyLock_Disable ? LibParam.KeyLockFunction.Disable :
                        rdata[RDO_DAT] == (Byte)eKeyLockEna.KeyLock_Enable ? LibParam.KeyLockFunction.Enable : LibParam.KeyLockFunction.Disable;
                }
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// キーロックスイッチの状態を取得
        /// </summary>
        /// <param name="KeytopLockList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetKeyLock(out LibParam.KeytopLock[] KeytopLockList)
        {
            // Closed handles give BadDevice here.
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Filled only after a successful read.
            LibParam.KeytopLock[] TempKeytopLock = new LibParam.KeytopLock[128];

            // キーボードオープン済みか
            if (ret == LibParam.AppError.NoError)
            {
                if (!HidIsOpened())
                {
                    ret = LibParam.AppError.BadDevice;
                }
            }

            if (LibParam.AppError.NoError == ret)
            {
                // One request with no payload.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETKEYLOCK;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[][] rdata;

                // Three reply packets of 58, 58 and 12 bytes, the same split as CMD_GetOnPos.
                ret = ObraRixIoControl("CMD_GetKeyLock", sdata, out rdata, new int[] { 58, 58, 12 });

                // Key i is in packet i / 58 at offset i % 58, so key 58 is the first byte of
                // packet 1.
                for (int i = 0; i < 128; i++)
                {
                    // One byte per key.
                    Byte sr = rdata[(i / 58)][RDO_DAT + i % 58];
                    // 1 means Lock, and 0 or any other byte is reported as Unlock.
                    TempKeytopLock[i] = (sr == 0x00) ? LibParam.KeytopLock.Unlock :
                        (sr == 0x01) ? LibParam.KeytopLock.Lock : LibParam.KeytopLock.Unlock;
                }
            }

            // An empty array on failure.
            KeytopLockList = (ret == LibParam.AppError.NoError) ? TempKeytopLock : new LibParam.KeytopLock[0];

            return ret;
        }

        /// <summary>
        /// キーロックスイッチの状態を設定
        /// </summary>
        /// <param name="KeytopLockList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetKeyLock(LibParam.KeytopLock[] KeytopLockList, bool ledReflection)
        {
            // Length is checked before the handle.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // 個数の確認
            if (Enumerable.Count(KeytopLockList) != 128)
            {
                // Anything other than exactly 128 entries gives BadParam.
                ret = LibParam.AppError.BadParam;
                return ret;
            }

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One buffer is reused for three packets.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // Stops at the first failing packet.
                for (int step = 0; step < 3 && (LibParam.AppError.NoError == ret); step++)
                {
                    // パケットの作成
                    sdata[SDO_HEAD] = 0;
                    sdata[SDO_SIG_L] = SIG_SEND;
                    sdata[SDO_SIG_H] = SIG_SEND;
                    sdata[SDO_CMD] = CMDC_SETKEYLOCK;
                    // First, middle and last markers.
                    sdata[SDO_FLG] = (step == 0) ? SRF_CONTINUE_1ST : (step == 2) ? SRF_CONTINUE_END : SRF_CONTINUE_PRG;
                    // Packet number 1 to 3.
                    sdata[SDO_FLG] += (Byte)(step + 1);
                    // Sets the 0x20 bit when ledReflection is false.
                    sdata[SDO_FLG] |= ledReflection ? SRF_LED_REFLECT : SRF_LED_NOT_INDICATE;
                    // Splits 128 keys as 59 + 59 + 10, the same as CMD_SetOnPos_Indi.
                    sdata[SDO_LEN] = (Byte)((step == 2) ? 0x0A : 0x3B);

                    // Every payload byte is a key state, starting at SDO_DAT_1.
                    for (int cnt = 0; cnt < sdata[SDO_LEN]; cnt++)
                    {
                        Byte send_level = 0;

                        // Step 2, cnt 9 maps to key 127.
                        int clnum = step * 59 + cnt;
                        // A value other than Unlock or Lock is sent as 0 (unlocked).
                        send_level = KeytopLockList[clnum] == LibParam.KeytopLock.Unlock ? (Byte)0 :  
                            KeytopLockList[clnum] == LibParam.KeytopLock.Lock ? (Byte)1 : (Byte)0;

                        // Written one byte per key.
                        sdata[SDO_DAT_1 + cnt] = send_level;
                    }

                    // Each packet is sent as soon as it is filled.
                    ret = ObraRixIoControl("CMD_SetKeyLock", sdata);
                }
            }

            // NoError when all packets succeeded or when the handle was closed.
            return ret;
        }

        /// <summary>
        /// キーコード編集状態の有効/無効の指定
        /// </summary>
        /// <param name="CodeChange"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetKeyCodeChange(LibParam.KeyCodeChange CodeChange)
        {
            // A closed handle returns NoError without sending.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // One payload byte holds the edit state.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SETCODECHG;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = 0x01;
                // Enable is sent as 1 (Key_Chg). Any other value is sent as 0 (Key_NoChg).
                sdata[SDO_DAT_1] = (Byte)((CodeChange == LibParam.KeyCodeChange.Enable) ? eKeyChg.Key_Chg : eKeyChg.Key_NoChg);

                // Status only.
                ret = ObraRixIoControl("CMD_SetKeyCodeChange", sdata);
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// キーコード編集状態の有効/無効の取得
        /// </summary>
        /// <param name="CodeChange"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_GetKeyCodeChange(out LibParam.KeyCodeChange CodeChange)
        {
            // A closed handle returns NoError with the state left at Disable.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // Disable until a reply says otherwise.
            CodeChange = LibParam.KeyCodeChange.Disable;
            // キーボードオープン済みか
            if (HidIsOpened())
            {
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_GETCODECHG;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                sdata[SDO_LEN] = SSZ_ZERO;

                Byte[] rdata;

                // One reply byte is expected.
                ret = ObraRixIoControl("CMD_GetKeyCodeChange", sdata, out rdata, 1);

                if (ret == LibParam.AppError.NoError)
                {
                    // Reply 1 gives Enable, and 0 or any unknown byte gives Disable.
                    CodeChange = rdata[RDO_DAT] == (Byte)eKeyChg.Key_NoChg ? LibParam.KeyCodeChange.Disable :
                        rdata[RDO_DAT] == (Byte)eKeyChg.Key_Chg ? LibParam.KeyCodeChange.Enable : LibParam.KeyCodeChange.Disable;
                }
            }

            // Exchange status or NoError.
            return ret;
        }

        /// <summary>
        /// ユーザーLED個別設定状態の変更
        /// ※位置インジケーターも兼ねる(SP)
        /// </summary>
        /// <param name="UserMode"></param>
        /// <param name="ColorList"></param>
        /// <returns></returns>
        public LibParam.AppError CMD_SetIndicatorLed(int UserMode, Color[] ColorList, bool ledReflection)
        {
            // The list must hold exactly four colours, checked before the handle.
            LibParam.AppError ret = LibParam.AppError.NoError;

            // 個数の確認
            if (Enumerable.Count(ColorList) != 4)
            {
                // A wrong count gives BadParam. A null list makes Enumerable.Count throw.
                ret = LibParam.AppError.BadParam;
                return ret;
            }

            // キーボードオープン済みか
            if (HidIsOpened())
            {
                // Fits in a single packet, so no sequence numbers are used.
                Byte[] sdata = new Byte[SSZ_TOTAL];

                // パケットの作成
                sdata[SDO_HEAD] = 0;
                sdata[SDO_SIG_L] = SIG_SEND;
                sdata[SDO_SIG_H] = SIG_SEND;
                sdata[SDO_CMD] = CMDC_SETINDICATOR;
                sdata[SDO_FLG] = SRF_NOT_CONTINUE;
                // The reflection bit is ORed onto the not-continued flag.
                sdata[SDO_FLG] |= ledReflection ? SRF_LED_REFLECT : SRF_LED_NOT_INDICATE;
                // 13 bytes: one mode byte plus 4 colours × 3.
                sdata[SDO_LEN] = 4 * 3 + 1;
                // One-based user mode: UserMode 0 is sent as 1.
                sdata[SDO_DAT_1] = (Byte)(UserMode + 1);

                // Offset within the colour bytes after the mode byte.
                int cnt = 0;
                // Writes the 12 colour bytes, three per pass. Pass cnt = 9 writes colour 3.
                while (cnt < (sdata[SDO_LEN] - 1))
                {
                    int clnum = cnt / 3;
                    // Only R, G and B are sent, and alpha is dropped.
                    sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].R;
                    sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].G;
                    sdata[SDO_DAT_2 + cnt++] = ColorList[clnum].B;
                }

                // Status only.
                ret = ObraRixIoControl("CMD_SetIndicatorLed", sdata);
            }

            // BadParam, the exchange result, or NoError when the handle was closed.
            return ret;
        }
        #endregion
    }
}
