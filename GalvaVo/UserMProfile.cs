/*
 * Converts a mouse's current settings to and from a user profile record kept as an XML entry
 * inside a profile archive, and pushes a loaded profile to the connected device. Write copies
 * button assignments, LED, DPI, lift-off and four custom keys from a MouseEntry into a
 * UserMProfileFile and saves it under an entry name built from the type string. Read loads that
 * entry, runs Verify and unescapes the comment, and Contains checks whether an archive holds the
 * entry. Apply copies the enabled sections back into the MouseEntry and sends device commands,
 * with each section running only while err is still NoError.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using System.Windows;
using SelviRen;
using VELMEVIK;

namespace GalvaVo
{
    class UserMProfile
    {
        /// <summary>
        /// Builds the record from the mouse field by field and hands it to LibUtil.SaveProfile,
        /// passing its returned code through unchanged; any exception thrown along the way, such as
        /// an index past the end of one of the mouse's lists, is turned into FileWrite.
        /// </summary>
        public static LibParam.AppError Write(string filePath, string keyboardType, MouseEntry mouse, string fileComment)
        {
            LibParam.AppError err = LibParam.AppError.NoError;

            try
            {
                var f = new UserMProfileFile();

                f.Type = "User Profile(Mouse)";
                // Name is the file name without folder or extension, e.g. profiles\work.dat gives
                // work.
                f.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);

                // The comment is stored percent-escaped; Read reverses this with
                // UnescapeDataString after a successful load.
                f.Comment = System.Uri.EscapeUriString(fileComment);

                // One entry per button setting; each takes Name and Code from the mouse's
                // ButtonList at the same index and Data from ButtonSettingList, so ButtonList must
                // be at least as long as ButtonSettingList.
                f.buttonList = new UserMProfileFile.ButtonSetting[mouse.ButtonSettingList.Count()];
                for (int i=0; i<mouse.ButtonSettingList.Count(); i++)
                {
                    f.buttonList[i] = new UserMProfileFile.ButtonSetting();

                    f.buttonList[i].Name = mouse.ButtonList[i].Name;
                    f.buttonList[i].Code = mouse.ButtonList[i].Code;
                    f.buttonList[i].Data = (LibParam.ButtonAssignCode)mouse.ButtonSettingList[i];
                }

                f.IndicatorEnable = mouse.IndicatorEnable;
                f.LogoEnable = mouse.LogoEnable;
                f.Luminance = mouse.Luminance;
                f.Color = mouse.Color;

                // One DPI entry per enable flag; Setting is the loop index cast to DpiSettingNo,
                // so entry 2 is written as (DpiSettingNo)2, and dpiSettingValue must have at least
                // as many items as dpiSettingEnable.
                f.dpiSettings = new UserMProfileFile.DpiSetting[mouse.dpiSettingEnable.Count()];
                for (int i = 0; i < mouse.dpiSettingEnable.Count(); i++)
                {
                    f.dpiSettings[i] = new UserMProfileFile.DpiSetting();
                    f.dpiSettings[i].Setting = (LibParam.DpiSettingNo)i;
                    f.dpiSettings[i].Enable = mouse.dpiSettingEnable[i];
                    f.dpiSettings[i].Value = mouse.dpiSettingValue[i];
                }
                f.DpiSelected = mouse.DpiSelected;

                f.LiftOffDistance = mouse.LiftOffDistance;

                // Always four custom-key slots, copied from the first four items of
                // mouse.CustomKeyList; a shorter list throws and ends as FileWrite. Apply reads
                // slot i - 2 for button list index i.
                f.CustomKeyList = new UserMProfileFile.CustomKeyEntry[4];
                for (int i = 0; i < f.CustomKeyList.Count(); i++)
                {
                    f.CustomKeyList[i] = new UserMProfileFile.CustomKeyEntry();

                    f.CustomKeyList[i].Code = mouse.CustomKeyList[i].Code;
                    f.CustomKeyList[i].Modifier = mouse.CustomKeyList[i].Modifier;
                    f.CustomKeyList[i].KeyCode = mouse.CustomKeyList[i].KeyCode;
                }

                //Save to file
                String internalFileName = "profile." + keyboardType + ".xml";

                // The entry name embeds the type string, e.g. X gives profile.X.xml; Read and
                // Contains build the same name from their own type argument, so the same string
                // must be passed to find this entry again.
                err = LibUtil.SaveProfile<UserMProfileFile>(filePath,ref f, internalFileName);
            }
            catch
            {
                err = LibParam.AppError.FileWrite;
            }

            return err;
        }


        /// <summary>
        /// Loads the entry for mouseType into profile; Verify and the comment unescape run only on
        /// NoError, so on failure profile holds whatever LoadProfile left in the out parameter and
        /// its error code is returned as is.
        /// </summary>
        public static LibParam.AppError Read(string filePath, string mouseType, out UserMProfileFile profile)
        {
            LibParam.AppError err = LibParam.AppError.NoError;


            //Local file を読み込む
            String internalFileName;
            internalFileName = "profile." + mouseType + ".xml";
            err = LibUtil.LoadProfile<UserMProfileFile>(filePath, out profile, internalFileName);
            if (err == LibParam.AppError.NoError)
            {
                Verify(ref profile);
				profile.Comment = System.Uri.UnescapeDataString(profile.Comment);
            }

            return err;
        }

        /// <summary>
        /// Returns false without opening anything when filePath doesn't exist; otherwise asks
        /// ZipUtil whether the archive has the profile.&lt;type&gt;.xml entry.
        /// </summary>
        public static bool Contains(string filePath, string mouseType)
        {
            bool contains = false;
            if (System.IO.File.Exists(filePath))
            {
                String internalFileName = "profile." + mouseType + ".xml";
                contains = ZipUtil.Contains(filePath, internalFileName);
            }

            return contains;
        }

        public static LibParam.AppError Verify(ref UserMProfileFile profile)
        {
            LibParam.AppError err = LibParam.AppError.NoError;




            return err;
        }




        /// <summary>
        /// Linear search of the mouse's ButtonList for the first button whose Code equals the Code
        /// of profile button number index; returns that position, or -1 when the current mouse has
        /// no such button. E.g. a profile code found at mouse position 3 gives 3.
        /// </summary>
        private static int GetButtonIndex(ref MouseEntry mouse, ref UserMProfileFile profile, int index)
        {
            int pos = -1;

            var s = profile.buttonList[index];

            for (int x = 0; x < mouse.ButtonList.Count(); x++)
            {
                if (mouse.ButtonList[x].Code == s.Code)
                {
                    pos = x;
                    break;
                }
            }


            return pos;
        }

        /// <summary>
        /// Keyboard counterpart of GetButtonIndex: a keytop matches only when both Type and Code
        /// agree, and the first match's position is returned, -1 otherwise.
        /// </summary>
        private static int GetKeytopIndex(ref KeyboardEntry keyboard, ref UserProfileFile profile, int index)
        {
            int pos = -1;

            var s = profile.keytopList[index];

            for (int x = 0; x < keyboard.KeytopList.Count(); x++)
            {
                if (keyboard.KeytopList[x].Type == s.Type)
                {
                    if (keyboard.KeytopList[x].Code == s.Code)
                    {
                        pos = x;
                        break;
                    }
                }
            }


            return pos;
        }


        /// <summary>
        /// Applies each profile section whose MProfileEntry key is present and true in
        /// enableFunction; a missing key counts as disabled. After a device command fails, later
        /// err-gated sends are skipped and that error is returned. App.Current.MainWindow must be a
        /// MainWindow, because the cast runs before anything else.
        /// </summary>
        public static LibParam.AppError Apply(ref MouseEntry mouse, UserMProfileFile profile,
                                              System.Collections.Generic.Dictionary<LibParam.MProfileEntry, bool> enableFunction)
        {
            var err = LibParam.AppError.NoError;
            MainWindow win = ((MainWindow)App.Current.MainWindow);
            int pos;

            // Position of each profile button on the current mouse, -1 if absent, so the copy loop
            // below can skip buttons this mouse doesn't have.
            int[] indexList = new int[profile.buttonList.Count()];
            for (int i = 0; i < indexList.Count(); i++)
            {
                indexList[i] = GetButtonIndex(ref mouse, ref profile, i);
            }


            if (err == LibParam.AppError.NoError)
            {
                if (enableFunction.ContainsKey(LibParam.MProfileEntry.Button)
                    && enableFunction[LibParam.MProfileEntry.Button])
                {
                    // A found match only decides whether entry i is copied; the value is written
                    // to ButtonSettingList at the same index i, not at the matched position.
                    for (int i = 0; i < profile.buttonList.Count(); i++)
                    {
                        if ((pos = indexList[i]) == -1)
                        {
                            continue;
                        }
                        mouse.ButtonSettingList[i] = (Byte)profile.buttonList[i].Data;
                    }

                    // Sends each button in list order; while err is NoError each successful send
                    // is followed by HidWait, and after a failure the window is flagged and the
                    // remaining iterations send nothing.
                    for (int i = 0; i < profile.buttonList.Count(); i++)
                    {
                        // Onボタンについてはここでは定義を送らない
                        if (profile.buttonList[i].Code == LibParam.ButtonNo.Button1)
                        {
                            if (err == LibParam.AppError.NoError)
                            {
                                // Button1 takes a two-way setting: 0 when the profile assigns
                                // Func_LClick, 1 for any other assignment.
                                err = mouse.CMD_SetBtn12Setting(profile.buttonList[i].Data == LibParam.ButtonAssignCode.Func_LClick ? 0 : 1);
                                if (err == LibParam.AppError.NoError)
                                {
                                    AppParam.Device.HidWait();
                                }
                                else
                                {
                                    win.SetConnectedDeviceError();
                                }
                            }
                        }
                        // オフボタンは定義することが出来ないため無視
                        else if ((int)profile.buttonList[i].Code >= 2)
                        {
                            // ファンクション動作はデバイスでチェックしないため、ここでチェックする
                            Byte sendData = mouse.ButtonSettingList[i];
                            // The value sent comes from ButtonSettingList, which the copy loop
                            // just filled or which keeps the mouse's previous value where the
                            // button was skipped. On a mouse without custom-key support, 11 or 44
                            // on Button3 to Button6 is replaced by the button's own number, e.g.
                            // 44 on Button5 is sent as 5; other buttons keep 11 or 44.
                            if (sendData == 11 || sendData == 44)
                            {
                                if (!mouse.IsSupportedCustomKeySetting)
                                {
                                    if (profile.buttonList[i].Code == LibParam.ButtonNo.Button3)
                                    {
                                        sendData = 3;
                                    }
                                    else if (profile.buttonList[i].Code == LibParam.ButtonNo.Button4)
                                    {
                                        sendData = 4;
                                    }
                                    else if (profile.buttonList[i].Code == LibParam.ButtonNo.Button5)
                                    {
                                        sendData = 5;
                                    }
                                    else if (profile.buttonList[i].Code == LibParam.ButtonNo.Button6)
                                    {
                                        sendData = 6;
                                    }
                                }
                            }

                            if (err == LibParam.AppError.NoError)
                            {
                                // The button code goes out as its int value together with the
                                // possibly replaced assignment.
                                err = mouse.CMD_SetBtnFuncSetting((int)profile.buttonList[i].Code, sendData);

                                if (err == LibParam.AppError.NoError)
                                {
                                    AppParam.Device.HidWait();
                                }
                                else
                                {
                                    win.SetConnectedDeviceError();
                                }

                                // Custom Key設定
                                // button code 44 = Custom Key 
                                if (sendData == 44)
                                {
                                    // The custom-key slot is i - 2, so button list index 2 reads
                                    // CustomKeyList[0] and index 5 reads CustomKeyList[3]; the
                                    // four slots Write creates cover indexes 2 to 5. Its result
                                    // replaces err, gating the next buttons and sections, and no
                                    // HidWait follows it.
                                    err = mouse.CMD_SetCustomKeysSetting((int)profile.buttonList[i].Code, 
                                                                profile.CustomKeyList[i - 2].Modifier, 
                                                                profile.CustomKeyList[i - 2].KeyCode);
                                    
                                }
                            }
                        }
                    }
                }
            }

            if (err == LibParam.AppError.NoError)
            {
                if (enableFunction.ContainsKey(LibParam.MProfileEntry.LED)
                    && enableFunction[LibParam.MProfileEntry.LED])
                {

                    // The mouse object takes the LED values before the command is sent, so it
                    // holds the profile's values even when the send fails.
                    mouse.IndicatorEnable = profile.IndicatorEnable;
                    mouse.LogoEnable = profile.LogoEnable;
                    mouse.Color = profile.Color;
                    mouse.Luminance = profile.Luminance;

                    // Color and luminance go to the device as the int values of their enums.
                    err = mouse.CMD_SetLedSetting((int)profile.Color, (int)profile.Luminance, profile.IndicatorEnable, profile.LogoEnable);
                    if (err == LibParam.AppError.NoError)
                    {
                        AppParam.Device.HidWait();
                    }
                    else
                    {
                        win.SetConnectedDeviceError();
                    }
                }
            }

            if (err == LibParam.AppError.NoError)
            {
                // Sensor DPI
                if (enableFunction.ContainsKey(LibParam.MProfileEntry.SensorDPI)
                    && enableFunction[LibParam.MProfileEntry.SensorDPI])
                {

                    // The selected slot is copied first; the loop then stores and sends every slot
                    // in order.
                    mouse.DpiSelected = profile.DpiSelected;

                    for (int i = 0; i < profile.dpiSettings.Count(); i++)
                    {
                        if (err == LibParam.AppError.NoError)
                        {
                            // Copying happens only while err is NoError, so slots after a failed
                            // send keep their old values in the mouse.
                            mouse.dpiSettingEnable[i] = profile.dpiSettings[i].Enable;
                            mouse.dpiSettingValue[i] = profile.dpiSettings[i].Value;

                            err = mouse.CMD_SetSensorDpiSetting((int)profile.dpiSettings[i].Setting,
                                                                profile.dpiSettings[i].Enable,
                                                                profile.dpiSettings[i].Value);
                            if (err == LibParam.AppError.NoError)
                            {
                                AppParam.Device.HidWait();
                            }
                            else
                            {
                                win.SetConnectedDeviceError();
                            }
                        }
                    }

                    // Maps the selected slot to its index in dpiSettings: a value of 0 gives 0,
                    // Setting2 gives 1, Setting3 gives 2, Setting4 gives 3, anything else -1. E.g.
                    // Setting3 resends profile.dpiSettings[2]. This step runs whether or not the
                    // loop above failed.
                    int currentDpiSetting = (mouse.DpiSelected == 0) ? 0
                        : (mouse.DpiSelected == LibParam.DpiSettingNo.Setting2) ? 1
                        : (mouse.DpiSelected == LibParam.DpiSettingNo.Setting3) ? 2
                        : (mouse.DpiSelected == LibParam.DpiSettingNo.Setting4) ? 3
                        : -1;
                    if (0 <= currentDpiSetting && 3 >= currentDpiSetting)
                    {
                        // The selected slot is sent once more after all slots, and its result
                        // replaces err; no HidWait follows it.
                        err = mouse.CMD_SetSensorDpiSetting(
                            (int)mouse.DpiSelected, profile.dpiSettings[currentDpiSetting].Enable, profile.dpiSettings[currentDpiSetting].Value);
                    }
                    else
                    {
                        // An unmapped selection flags the device error on the window but leaves
                        // err as it was.
                        win.SetConnectedDeviceError();
                    }
                }
                // Lift-off distance sits inside the same outer block as DPI, so it runs only if
                // err was NoError before the DPI section and still is after it.
                if (err == LibParam.AppError.NoError)
                {
                    // Sensor LoD
                    if (enableFunction.ContainsKey(LibParam.MProfileEntry.SensorLoD)
                        && enableFunction[LibParam.MProfileEntry.SensorLoD])
                    {

                        mouse.LiftOffDistance = profile.LiftOffDistance;

                        // Sent as the int value of the LoD enum; as with LED, the mouse field is
                        // set before the command.
                        err = mouse.CMD_SetSensorLodSetting((int)profile.LiftOffDistance);
                        if (err == LibParam.AppError.NoError)
                        {
                            AppParam.Device.HidWait();
                        }
                        else
                        {
                            win.SetConnectedDeviceError();
                        }


                    }
                }
            }

            return err;
        }
    }
}
