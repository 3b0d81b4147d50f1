/*
 * Saves, loads and applies per-keyboard user profiles. Write copies a KeyboardEntry's APC, LED,
 * user colour and key lock settings into a UserProfileFile and passes it to AppUtil.SaveProfile
 * under the entry name profile.<keyboardType>.xml. Read loads that same entry and unescapes the
 * comment, and Contains asks ZipUtil whether a file holds it. Apply matches each profile keytop to
 * a keyboard keytop by Type and Code and copies the enabled settings into the keyboard. It then
 * sends the keytop state of AppParam.Device to the hardware in the order APC, user colour LEDs,
 * key lock, and skips the later sections after the first failing command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace GalvaVo
{
    class UserProfile
    {
        /// <summary>
        /// Builds a UserProfileFile from the keyboard's current settings and saves it, turning any
        /// exception into FileWrite. The comment is URI-escaped here and unescaped again in Read.
        /// All four function-enable flags are written as true, so a profile made here offers every
        /// section to Apply.
        /// </summary>
        public static AppParam.AppError Write(string filePath, string keyboardType, KeyboardEntry keyboard, string fileComment)
        {
            AppParam.AppError result = AppParam.AppError.NoError;

            try
            {
                UserProfileFile userProfile = new UserProfileFile();

                userProfile.Type = "User Profile";
                userProfile.Name = Path.GetFileNameWithoutExtension(filePath);
                userProfile.Comment = Uri.EscapeUriString(fileComment);

                userProfile.KeyboardType = keyboard.KeyboardType;
                userProfile.LedBrightnessEnable = true;
                userProfile.ApcFunctionEnable = true;
                userProfile.LedFunctionEnable = true;
                userProfile.KeyLockFunctionEnable = true;
                userProfile.ApcFunction = keyboard.ApcFunction;
                userProfile.ApcLevel = keyboard.ApcLevel;
                userProfile.LedBrightness = keyboard.LedBrightness;
                userProfile.LedFunction = keyboard.LedFunction;
                // LedSelect and LedColor are indexed by FunctionItem; UserSetting contributes only
                // a selection and no colour.
                userProfile.LedUserColorLedSelect = keyboard.LedSelect[AppParam.FunctionItem.UserSetting];
                userProfile.LedPressedKeyLightingLedSelect = keyboard.LedSelect[AppParam.FunctionItem.PressedKeyLighting];
                userProfile.LedPressedKeyLightingColor = AppUtil.ColorToStr(keyboard.LedColor[AppParam.FunctionItem.PressedKeyLighting]);
                userProfile.LedPressedKeyLightingWithBLLedSelect = keyboard.LedSelect[AppParam.FunctionItem.PressedKeyLightingWithBL];
                userProfile.LedPressedKeyLightingWithBLColor = AppUtil.ColorToStr(keyboard.LedColor[AppParam.FunctionItem.PressedKeyLightingWithBL]);
                userProfile.LedShootingStarLedSelect = keyboard.LedSelect[AppParam.FunctionItem.ShootingStar];
                userProfile.LedShootingStarColor = AppUtil.ColorToStr(keyboard.LedColor[AppParam.FunctionItem.ShootingStar]);
                userProfile.LedShootingStarInterval = keyboard.LedShootingStarInterval;
                userProfile.KeyLock = keyboard.KeyLockEnable;

                // The keytop array has the same length and order as keyboard.KeytopList, but Apply
                // matches entries by Type and Code, not by position.
                userProfile.keytopList = new UserProfileFile.KeytopEntry[keyboard.KeytopList.Count()];
                for (int i = 0; i <userProfile.keytopList.Count(); i++)
                {
                    userProfile.keytopList[i] = new UserProfileFile.KeytopEntry();
                    userProfile.keytopList[i].Type = keyboard.KeytopList[i].Type;
                    userProfile.keytopList[i].Name = keyboard.KeytopList[i].Name;
                    userProfile.keytopList[i].Code = keyboard.KeytopList[i].Code;
                    userProfile.keytopList[i].ApcLevel = keyboard.KeytopList[i].ApcLevel;
                    userProfile.keytopList[i].KeytopLock = keyboard.KeytopList[i].Lock;
                    // Three colour slots per keytop; Apply ties slots 0, 1 and 2 to UserSetting1,
                    // UserSetting2 and UserSetting3.
                    userProfile.keytopList[i].UserColor = new string[3];
                    for (int j = 0; j < userProfile.keytopList[i].UserColor.Count(); j++)
                    {
                        Color c = keyboard.KeytopList[i].UserColor[j];
                        // A fully transparent colour (alpha 0) is stored as an empty string
                        // instead of a colour string.
                        userProfile.keytopList[i].UserColor[j] = (c.A == 0) ? "" : AppUtil.ColorToStr(c);
                    }
                }

                // For keyboardType "X" the entry is profile.X.xml; Read and Contains build the
                // same name, so the three must stay in step.
                string saveFile = "profile." + keyboardType + ".xml";
                result = AppUtil.SaveProfile(filePath, ref userProfile, saveFile);
            }
            catch
            {
                result = AppParam.AppError.FileWrite;
            }

            return result;
        }

        /// <summary>
        /// Verify and the comment unescape run only when loading returns NoError; otherwise profile
        /// holds whatever LoadProfile left in it.
        /// </summary>
        public static AppParam.AppError Read(string filePath, string keyboardType, out UserProfileFile profile)
        {
            AppParam.AppError result = AppParam.AppError.NoError;

            string loadFile = "profile." + keyboardType + ".xml";
            result = AppUtil.LoadProfile(filePath, out profile, loadFile);

            if (result == AppParam.AppError.NoError)
            {
                Verify(ref profile);
                profile.Comment = Uri.UnescapeDataString(profile.Comment);
            }

            return result;
        }

        /// <summary>
        /// Returns false without opening anything when the file does not exist.
        /// </summary>
        public static bool Contains(string filePath, string keyboardType)
        {
            bool result = false;

            if (File.Exists(filePath))
            {
                string profile = "profile." + keyboardType + ".xml";
                result = ZipUtil.Contains(filePath, profile);
            }

            return result;
        }

        /// <summary>
        /// Returns NoError and leaves profile unchanged; Read ignores the returned value.
        /// </summary>
        public static AppParam.AppError Verify(ref UserProfileFile profile)
        {
            AppParam.AppError result = AppParam.AppError.NoError;
            return result;
        }

        /// <summary>
        /// Returns the index of the first keyboard keytop with the same Type and Code as profile
        /// keytop index, or -1 if none matches. For example, a profile Button with Code 30 maps to
        /// whichever keyboard entry is a Button with Code 30, wherever it sits in the list.
        /// </summary>
        private static int GetKeytopIndex(ref KeyboardEntry keyboard, ref UserProfileFile profile, int index)
        {
            int result = -1;

            UserProfileFile.KeytopEntry pKeytop = profile.keytopList[index];
            for (int i = 0; i < keyboard.KeytopList.Count(); i++)
            {
                if (keyboard.KeytopList[i].Type == pKeytop.Type)
                {
                    if (keyboard.KeytopList[i].Code == pKeytop.Code)
                    {
                        result = i;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a section only if the profile flags it enabled and enableFunction holds its key
        /// set to true; a missing key counts as off. A keyboard type mismatch, or a device that is
        /// absent or not a KeyboardEntry, gives BadParam and no section runs. After each successful
        /// command HidWait is called. After a failed one the main window's SetConnectedDeviceError
        /// is called and the remaining sections are skipped.
        /// </summary>
        public static AppParam.AppError Apply(ref KeyboardEntry keyboard, UserProfileFile profile, Dictionary<AppParam.ProfileEntry, bool> enableFunction)
        {
            AppParam.AppError result = AppParam.AppError.NoError;
            MainWindow mainWnd = (MainWindow)System.Windows.Application.Current.MainWindow;

            // Check - Input Data
            if (keyboard.KeyboardType != profile.KeyboardType)
            {
                result = AppParam.AppError.BadParam;
            }

            // The as-cast yields null both when no device is set and when it is of another type.
            if (AppParam.Device == null || (AppParam.Device as KeyboardEntry) == null)
            {
                result = AppParam.AppError.BadParam;
            }

            int index;
            KeyboardEntry device = (KeyboardEntry)AppParam.Device;

            if (result == AppParam.AppError.NoError)
            {
                // Matching is done once up front: pKeytopIndex[i] holds the keyboard index for
                // profile keytop i, or -1, so keytops this keyboard lacks are skipped in every
                // section.
                int[] pKeytopIndex = new int[profile.keytopList.Count()];
                for (int i = 0; i < pKeytopIndex.Count(); i++)
                { 
                    pKeytopIndex[i] = GetKeytopIndex(ref keyboard, ref profile,  i);
                }

                // APC
                if (result == AppParam.AppError.NoError)
                {
                    if (profile.ApcFunctionEnable)
                    {
                        if (enableFunction.ContainsKey(AppParam.ProfileEntry.Apc) && enableFunction[AppParam.ProfileEntry.Apc])
                        {
                            // Get Current Setting
                            for (int i = 0; i < profile.keytopList.Count(); i++)
                            {
                                if ((index = pKeytopIndex[i]) != -1)
                                {
                                    // Only Button keytops take an APC level from the profile.
                                    if (keyboard.KeytopList[index].Type == AppParam.KeytopEntryType.Button)
                                    {
                                        keyboard.KeytopList[index].ApcLevel = profile.keytopList[i].ApcLevel;
                                    }
                                }
                            }

                            // The table has 128 slots indexed by keytop Code, so button codes must
                            // lie in 0 to 127. Codes with no button stay High, and a button with
                            // Code 5 writes its level into slot 5.
                            AppParam.ApcLevel[] apcLevel = AppUtil.Alloc<AppParam.ApcLevel>(128, AppParam.ApcLevel.High);
                            for (int i = 0; i < device.KeytopList.Length; i++)
                            {
                                if (device.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                                {
                                    apcLevel[device.KeytopList[i].Code] = device.KeytopList[i].ApcLevel;
                                }
                            }

                            result = device.CMD_SetOnPos_Indi(apcLevel, false);
                            if (result == AppParam.AppError.NoError)
                            {
                                device.HidWait();
                            }
                            else
                            {
                                mainWnd.SetConnectedDeviceError();
                            }
                        }
                    }
                }

                // USER COLOR LED
                if (result == AppParam.AppError.NoError)
                {
                    if (profile.LedFunctionEnable)
                    {
                        // User colour slot i is enabled by UserSetting1, UserSetting2 or
                        // UserSetting3; a slot whose key is missing from enableFunction stays off,
                        // and any index above 2 looks up ProfileEntry value 0.
                        bool[] aUserColorFunctionEnable = new bool[(int)AppParam.UserColorCount];
                        for (int i = 0; i < (int)AppParam.UserColorCount; i++)
                        {
                            AppParam.ProfileEntry entry = (i == 0) ? AppParam.ProfileEntry.UserSetting1 :
                                                          (i == 1) ? AppParam.ProfileEntry.UserSetting2 :
                                                          (i == 2) ? AppParam.ProfileEntry.UserSetting3 :
                                                          0;
                            if (enableFunction.ContainsKey(entry))
                            {
                                aUserColorFunctionEnable[i] = enableFunction[entry];
                            }
                        }

                        // Get Current Setting
                        for (int i = 0; i < profile.keytopList.Count(); i++)
                        {
                            if ((index = pKeytopIndex[i]) != -1)
                            {
                                // Only enabled slots are copied, up to the shorter of the two
                                // colour arrays; every stored string is parsed with
                                // StrToColorArgb, including the empty strings Write uses for
                                // transparent colours.
                                for (int j = 0; (j < profile.keytopList[i].UserColor.Count() && j < keyboard.KeytopList[index].UserColor.Count()); j++)
                                {
                                    if (aUserColorFunctionEnable[j])
                                    {
                                        keyboard.KeytopList[index].UserColor[j] = AppUtil.StrToColorArgb(profile.keytopList[i].UserColor[j]);
                                    }
                                }
                            }
                        }

                        // One device upload per enabled slot, with the slot count taken from the
                        // first keyboard keytop, so KeytopList needs at least one entry; the loop
                        // ends as soon as a command fails.
                        for (int i = 0; (i < keyboard.KeytopList[0].UserColor.Count() && result == AppParam.AppError.NoError); i++)
                        {
                            if (aUserColorFunctionEnable[i])
                            {
                                // Buttons fill a 128-entry colour table and LED indicators a
                                // 4-entry one, both indexed by Code and defaulting to transparent
                                // black; other keytop types are not sent.
                                Color[] aColorButton = AppUtil.Alloc<Color>(128, Color.FromArgb(0, 0, 0, 0));
                                Color[] aColorIndicatorLed = AppUtil.Alloc<Color>(4, Color.FromArgb(0, 0, 0, 0));
                                for (int j = 0; j < device.KeytopList.Length; j++)
                                {
                                    if (device.KeytopList[j].Type == AppParam.KeytopEntryType.Button)
                                    {
                                        aColorButton[device.KeytopList[j].Code] = device.KeytopList[j].UserColor[i];
                                    }
                                    else if (device.KeytopList[j].Type == AppParam.KeytopEntryType.LedIndicator)
                                    {
                                        aColorIndicatorLed[device.KeytopList[j].Code] = device.KeytopList[j].UserColor[i];
                                    }
                                }

                                // Indicator colours are sent only after the button colours succeed
                                // and HidWait returns; a failure in either step reports the device
                                // error once.
                                result = device.CMD_SetUserLedSetting(i, aColorButton, false);
                                if (result == AppParam.AppError.NoError)
                                {
                                    device.HidWait();
                                    result = device.CMD_SetIndicatorLed(i, aColorIndicatorLed, false);
                                    if (result == AppParam.AppError.NoError)
                                    {
                                        device.HidWait();
                                    }
                                }   
                                
                                if (result != AppParam.AppError.NoError)
                                {
                                    mainWnd.SetConnectedDeviceError();
                                }
                            }
                        }
                    }
                }

                // KEY LOCK
                if (result == AppParam.AppError.NoError)
                {
                    if (profile.KeyLockFunctionEnable)
                    {
                        if (enableFunction.ContainsKey(AppParam.ProfileEntry.KeyLock) && enableFunction[AppParam.ProfileEntry.KeyLock])
                        {
                            for (int i = 0; i < profile.keytopList.Count(); i++)
                            {
                                if ((index = pKeytopIndex[i]) != -1)
                                {
                                    // Lock states are copied only for matched Button keytops.
                                    if (keyboard.KeytopList[index].Type == AppParam.KeytopEntryType.Button)
                                    {
                                        keyboard.KeytopList[index].Lock = profile.keytopList[i].KeytopLock;
                                    }
                                }
                            }

                            // Codes with no button are sent as Unlock in the 128-slot table.
                            AppParam.KeytopLock[] keytopLock = AppUtil.Alloc<AppParam.KeytopLock>(128, AppParam.KeytopLock.Unlock);
                            for (int i = 0; i < device.KeytopList.Length; i++)
                            {
                                if (device.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                                {
                                    keytopLock[device.KeytopList[i].Code] = device.KeytopList[i].Lock;
                                }
                            }

                            result = device.CMD_SetKeyLock(keytopLock, false);
                            if (result == AppParam.AppError.NoError)
                            {
                                device.HidWait();
                            }
                            else
                            {
                                mainWnd.SetConnectedDeviceError();
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
