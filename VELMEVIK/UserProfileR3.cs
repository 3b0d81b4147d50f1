/*
 * Saves R3 keyboard profiles to file, loads them back and applies them to a keyboard.
 * UserProfileR3.Write copies a KeyboardEntryR3's settings into a UserProfileR3_File, URI-escaping
 * its text fields, and stores it with LibUtil.SaveProfile under the entry name
 * "profile.<keyboardType>.xml". Read loads that same entry and unescapes only Name and Comment;
 * DeviceName and the slot names stay escaped until Apply unescapes them. Apply first checks that
 * layout type, device, support flags and generation fit the target keyboard, then pushes the
 * settings through the keyboard's setter and send methods and refreshes the main window. Which
 * sections a file holds depends on the series and feature flags of the keyboard it was written
 * from, so many array fields can be null after loading.
 */
using SelviRen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace VELMEVIK
{
    /// <summary>
    /// Profile file class for R3 keyboards
    /// </summary>
    public class UserProfileR3_File : IProfileBase
    {
        /// <summary>
        /// Profile metadata
        /// </summary>
        #region Metadata
        public String       Type;               // {data typename}
        
        /// <summary>
        /// Stored URI-escaped by Write. UserProfileR3.Read unescapes it and Comment right after
        /// loading, so code that uses a loaded profile sees plain text here.
        /// </summary>
        public String       Name;               // display name of this profile
        public String       Comment;            // file comment for this profile
        
        /// <summary>
        /// Holds the escaped text of keyboardLayoutType. Apply compares it, still escaped, with the
        /// escaped layout type of the target keyboard and rejects the profile on any difference.
        /// </summary>
        public String       KeyboardType;       // free word for verify compatibility
        
        /// <summary>
        /// Stays escaped after Read. Apply unescapes it just before writing it back to the device
        /// as its name.
        /// </summary>
        public String       DeviceName;         // device name of this device
        /// <summary>
        /// Four escaped names for Hybrid keyboards, read in order Slot1 to Slot4, and an empty
        /// array for other connect types. Apply writes back at most the first four.
        /// </summary>
        public String[]     Slot;               // slot name of this device
        #endregion

        /// <summary>
        /// key top definition
        /// </summary>
        #region Keytop
        public class KeytopEntry
        {
            /// <summary>
            /// Type and Code together identify the keytop when Apply looks for it on the target
            /// keyboard; Name plays no part in that matching.
            /// </summary>
            public LibParam.KeytopEntryType Type;           // keytop type
            public String       Name;                       // name of keytop
            public Int32        Code;                       // key scan code

            /// <summary>
            /// Apply copies entries 0 and 1 to Button keytops, and entries 2 and 3 only when both
            /// profile and keyboard support 3rd gen APC and this array has at least four entries.
            /// </summary>
            public LibParam.ApcLevel[]  ApcLevel;           // apc setting of this keytop

            /// <summary>
            /// Normal and function key codes per keymap side: entries 0 to 3 hold sides A and B,
            /// entries 4 to 7 sides C and D. The array has 4 entries, or 8 when the source keyboard
            /// supports 3rd gen APC.
            /// </summary>
            public int[]        KeyMapping;                 // key mapping

            /// <summary>
            /// Filled only for X1 series keyboards and null otherwise; Apply leaves the keyboard's
            /// value alone when this is null.
            /// </summary>
            public Boolean[]    MashAssist;                 // mash assist

            /// <summary>
            /// Filled only when the source keyboard supports hold swap. Apply copies no more
            /// entries than the target keytop's own array has.
            /// </summary>
            public Boolean[]    HoldSwap;                   // hold swap

            // effect
            public R3_KeyButtonEffect   KeyEffect;              // target of key effect
            /// <summary>
            /// Like KeyEffect and KeyEffectColor, filled only for X1 keyboards, and copied back to
            /// X1 keyboards without a null check.
            /// </summary>
            public R3_KeyButtonEffect   KeyEffectAction;        // target of key action effect
            public System.Windows.Media.Color KeyEffectColor;   // brushtype of key effect
        }                                   // keytop definition
        /// <summary>
        /// One entry per keytop of the source keyboard, in its KeytopList order. Apply does not
        /// depend on that order because it matches entries by type and code.
        /// </summary>
        public KeytopEntry[]    keytopList;                     // keytop definition list
        #endregion

        /// <summary>
        /// key macro settings
        /// </summary>
        #region Macro
        public Boolean      MacroEnable;                        // enable macro

        // this parameter setting is need to specify one macro
        // key code is not contained these parameter
        public KeyboardEntryR3.MacroParam[] MacroParam;
        #endregion

        /// <summary>
        /// effect and action settings
        /// </summary>
        #region Effect & Action
        public KeyboardEntryR3.EffectParam[]    EffectParam;        // effect settings
        /// <summary>
        /// Six effect and six action categories, saved only for X1 keyboards; Apply takes at most
        /// six of each.
        /// </summary>
        public KeyboardEntryR3.ActionParam[]    ActionParam;        // action settings
        #endregion

        /// <summary>
        /// illuminetion settings
        /// </summary>
        #region Illumination
        public KeyboardEntryR3.X1_IllumiBrightness	Illumi_Brightness;
        public Boolean                              Illumi_CapsLockKeyLink;
        public System.Windows.Media.Color           Illumi_CapsLockColor;
        public Boolean                              Illumi_ScrollLockKeyLink;
        public System.Windows.Media.Color           Illumi_ScrollLockColor;

        /// <summary>
        /// Apply adopts the power-on, normal and idle effects only when the target keyboard's
        /// IsEnableItem accepts them; otherwise the keyboard keeps its current value.
        /// </summary>
        public KeyboardEntryR3.X1_IllumiPattern	Illumi_PowerOnEffect;
        public KeyboardEntryR3.X1_IllumiEffect	Illumi_NormalMode;
        public KeyboardEntryR3.X1_IllumiEffect	Illumi_IdleMode;
        /// <summary>
        /// Copied back by Apply with no check, unlike the effect settings above it.
        /// </summary>
        public Int32                                Illumi_IdleEnterTime;

        /// <summary>
        /// Filled only when the source keyboard supports scenes. Apply uses the scene data only if
        /// this is a valid index into SceneParam.Param.
        /// </summary>
        public Int32                        SceneSelect;
        public KeyboardEntryR3.GX1_SceneParam   SceneParam;

        /// <summary>
        /// Four entries, saved only for X1 keyboards of GX1P or a later generation.
        /// </summary>
        public KeyboardEntryR3.GX1P_IllumiParam[]   IllumiParam;
        #endregion

        /// <summary>
        /// profile support level settings
        /// </summary>
        #region Support Level Setting
        public Boolean      keyboardSupport_ApcMode;            // keyboard support APC mode
        /// <summary>
        /// Apply rejects the profile when any of these flags is true here but false on the target
        /// keyboard. keyboardSupport_ApcMode is saved but never checked, and
        /// keyboardSupport_KillSwitchEdit only decides how the kill switch step runs.
        /// </summary>
        public Boolean      keyboardSupport_ApcUserCustom;      // keyboard support APC user custom
        public Boolean      keyboardSupport_ShortcutKey;        // keyboard support shortcut key
        public Boolean      keyboardSupport_KillSwitchEdit;     // keyboard support kill switch edit
        public Boolean      keyboardSupport_3rdGenAPC;          // keyboard 3rd gen apc
        public Boolean      keyboardSupport_3rdGenAPCdynamic;   // keyboard 3rd gen apc dynamic control
        public Boolean      keyboardSupport_Macro;              // keyboard support macro
        public Boolean      keyboardSupport_HoldSwap;           // keyboard support hold swap
        public Boolean      keyboardSupport_Scene;              // keyboard support Scene Sw
        public Boolean      keyboardSupport_KillSwitch2nd;      // keyboard support kill switch 2nd
        /// <summary>
        /// Apply requires the same generation on both sides, not merely an equal or newer one.
        /// </summary>
        public KeyboardEntryR3.R3_KeyboardGx1Generation keyboardGx1Generation;  // keyboard generation
        #endregion

        /// <summary>
        /// global kill switch settings
        /// </summary>
        #region Kill Switch
        public Boolean      ApcKillSwitch;                      // apc kill switch

        /// <summary>
        /// Write fills either ApcKillSwitch or this array, chosen by
        /// keyboardSupport_KillSwitchEdit: 8 entries when kill switch 2nd is supported, 2 when it
        /// is not.
        /// </summary>
        public KeyboardEntryR3.GX1_KillSwitchParam[]    KillSwitchParam;
        #endregion

        /// <summary>
        /// apc user customize settings
        /// </summary>
        #region APC User Customize
        public KeyboardEntryR3.R3_ApcUserCustomParam[]  ApcUserCustomParam;
        #endregion

        /// <summary>
        /// Shortcut key definition
        /// </summary>
        #region Shortcut Key
        public KeyboardEntryR3.R3_ShortcutKeyParam[]    ShortcutKeyParam;
        #endregion

        /// <summary>
        /// Hold Swap target tap time
        /// </summary>
        #region Hold Swap
        public Int32[]  HoldSwapTapTime;
        #endregion
        
        #region Serialize
        /// <summary>
        /// Deserializes XML from the stream into this type and hands the result back through
        /// ProfileObject only when ReadXmlAs reports NoError, so after a failure the caller's
        /// reference is left as it was. The incoming object is cast with as, so any argument that
        /// is not a UserProfileR3_File is passed on as null.
        /// </summary>
        public LibParam.AppError Read(ref IProfileBase ProfileObject, Stream memoryStream)
        {
            UserProfileR3_File profileObject = ProfileObject as UserProfileR3_File;

            LibParam.AppError rc = XmlUtil.ReadXmlAs<UserProfileR3_File>(ref profileObject, memoryStream);
            if (rc == LibParam.AppError.NoError)
            {
                ProfileObject = profileObject;
            }

            return rc;
        }
        #endregion
    }                       // end of file class

    /// <summary>
    /// Profile class for R3 keyboards
    /// </summary>
    public class UserProfileR3
    {
        #region Method
        /// <summary>
        /// write profile to profile storage
        /// </summary>
        /// <param name="filePath">file path for profile</param>
        /// <param name="keyboard">target keyboard object</param>
        /// <param name="fileComment">file comment of this profile</param>
        /// <returns>result</returns>
        public static LibParam.AppError Write(String filePath, string keyboardType, KeyboardEntryR3 keyboard, String fileComment)
        {
            // Stays NoError only until SaveProfile's result replaces it; any exception thrown
            // while collecting settings or saving turns into FileWrite below.
            LibParam.AppError rc = LibParam.AppError.NoError;

            try
            {
                string tempStr;
                int tempInt;

                UserProfileR3_File profile = new UserProfileR3_File();

                profile.Type        = "R3 User Profile";

                // Text fields are stored URI-escaped. Name comes from the file name without its
                // extension, so a path ending in "My Keys.prf" gives "My%20Keys".
                profile.Name        = Uri.EscapeUriString(System.IO.Path.GetFileNameWithoutExtension(filePath));
                profile.Comment     = Uri.EscapeUriString(fileComment);

                profile.KeyboardType    = Uri.EscapeUriString(keyboard.keyboardLayoutType.ToString());

                // Each R3_GetInfo call returns its text through tempStr, which is escaped before
                // the next call reuses the variable.
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.DeviceName, out tempStr);
                profile.DeviceName  = Uri.EscapeUriString(tempStr);

                // fetch slot name
                if( keyboard.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid )
                {
                    // Hybrid keyboards have exactly four slot names, read in order Slot1 to
                    // Slot4.
                    profile.Slot    = new String[4];

                    keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot1, out tempStr);
                    profile.Slot[0] = Uri.EscapeUriString(tempStr);

                    keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot2, out tempStr);
                    profile.Slot[1] = Uri.EscapeUriString(tempStr);

                    keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot3, out tempStr);
                    profile.Slot[2] = Uri.EscapeUriString(tempStr);

                    keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot4, out tempStr);
                    profile.Slot[3] = Uri.EscapeUriString(tempStr);
                }
                else
                {
                    profile.Slot    = new String[0];
                }

                // fetch key top setting
                profile.keytopList = new UserProfileR3_File.KeytopEntry[keyboard.KeytopList.Count()];

                for (int index = 0; index < profile.keytopList.Count(); index++)
                {
                    profile.keytopList[index]           = new UserProfileR3_File.KeytopEntry();

                    profile.keytopList[index].Type      = keyboard.KeytopList[index].Type;
                    profile.keytopList[index].Name      = Uri.EscapeUriString(keyboard.KeytopList[index].Name);
                    profile.keytopList[index].Code      = keyboard.KeytopList[index].Code;

                    profile.keytopList[index].ApcLevel  = keyboard.KeytopList[index].ApcLevel;

                    // Keyboards with 3rd gen APC have four keymap sides, A to D, and the others
                    // two, A and B. Each side adds a normal and a function code, giving 8 or 4
                    // entries.
                    int maxKeymapSide = keyboard.keyboardSupport_3rdGenAPC ? 4 : 2;
                    profile.keytopList[index].KeyMapping    = new int[maxKeymapSide * 2];
                    for (int mapping = 0; mapping < maxKeymapSide; mapping++)
                    {
                        // Each pass handles one pair of keymap sides: 0 is A_Normal/A_Function, 1
                        // is B_Normal/B_Function, 2 is C_Normal/C_Function, 3 is D_Normal/D_Function. The
                        // primary side goes to KeyMapping[2*m] and the secondary to [2*m+1]. For
                        // example, m = 2 fills slots 4 and 5 with C_Normal and C_Function.
                        KeyboardEntryR3.R3_KeymapSide primary = mapping == 3 ? KeyboardEntryR3.R3_KeymapSide.D_Normal : mapping == 2 ? KeyboardEntryR3.R3_KeymapSide.C_Normal : mapping == 1 ? KeyboardEntryR3.R3_KeymapSide.B_Normal : KeyboardEntryR3.R3_KeymapSide.A_Normal;
                        KeyboardEntryR3.R3_KeymapSide secondary = mapping == 3 ? KeyboardEntryR3.R3_KeymapSide.D_Function : mapping == 2 ? KeyboardEntryR3.R3_KeymapSide.C_Function : mapping == 1 ? KeyboardEntryR3.R3_KeymapSide.B_Function : KeyboardEntryR3.R3_KeymapSide.A_Function;

                        // The keymap is indexed by Code - 1, so a keytop with Code 30 reads entry
                        // 29 of each side.
                        keyboard.R3_GetKeyCode(primary, (keyboard.KeytopList[index].Code - 1), out tempInt);
                        profile.keytopList[index].KeyMapping[mapping * 2]       = tempInt;

                        keyboard.R3_GetKeyCode(secondary, (keyboard.KeytopList[index].Code - 1), out tempInt);
                        profile.keytopList[index].KeyMapping[(mapping * 2) + 1] = tempInt;
                    }

                    // hold swap feature
                    if( keyboard.keyboardSupport_HoldSwap == true )
                    {
                        // Left null on keyboards without hold swap, which Apply's null checks
                        // allow for.
                        profile.keytopList[index].HoldSwap = keyboard.KeytopList[index].HoldSwap;
                    }

                    // mash assist feature
                    if( keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 )
                    {
                        // Mash assist and the per-key effect fields exist only for X1 keyboards;
                        // other series leave them null or at their default.
                        profile.keytopList[index].MashAssist    = keyboard.KeytopList[index].MashAssist;

                        profile.keytopList[index].KeyEffect         = keyboard.KeytopList[index].KeyEffect;
                        profile.keytopList[index].KeyEffectAction   = keyboard.KeytopList[index].KeyEffectAction;
                        profile.keytopList[index].KeyEffectColor    = keyboard.KeytopList[index].KeyEffectColor;
                    }
                }                                               // end of fetch of key top loop

                // fetch macro setting
                if( keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 || keyboard.keyboardSupport_Macro == true )
                {
                    // Macros are saved for every X1 keyboard and for any keyboard flagged for
                    // macro support: always eight slots, fetched one by one through X1_GetMacro.
                    profile.MacroEnable     = keyboard.MacroEnable;

                    profile.MacroParam      = new KeyboardEntryR3.MacroParam[8];
                    for( int index = 0; index < 8; index++ )
                    {
                        keyboard.X1_GetMacro(index, out profile.MacroParam[index]);
                    }
                }

                // fetch effect and action
                if( keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 )
                {
                    // Six effect categories and then six action categories are fetched by index
                    // into arrays of exactly that size.
                    profile.EffectParam     = new KeyboardEntryR3.EffectParam[6];
                    for( int effectCategory = 0; effectCategory < 6; effectCategory++ )
                    {
                        keyboard.X1_GetIlmEditEffect(effectCategory, out profile.EffectParam[effectCategory]);
                    }

                    profile.ActionParam     = new KeyboardEntryR3.ActionParam[6];
                    for( int actionCategory = 0; actionCategory < 6; actionCategory++ )
                    {
                        keyboard.X1_GetIlmEditAction(actionCategory, out profile.ActionParam[actionCategory]);
                    }

                    // Brightness, lock-key links and colors, the power-on effect and the normal
                    // and idle modes are copied as they stand; only X1 keyboards reach this point.
                    profile.Illumi_Brightness                   = keyboard.IllumiBrightness;
                    profile.Illumi_CapsLockKeyLink              = keyboard.CapsLockKeyLink;
                    profile.Illumi_CapsLockColor                = keyboard.CapsLockColor;
                    profile.Illumi_ScrollLockKeyLink            = keyboard.ScrollLockKeyLink;
                    profile.Illumi_ScrollLockColor              = keyboard.ScrollLockColor;

                    profile.Illumi_PowerOnEffect                = keyboard.IllumiPowerOnEffect;

                    profile.Illumi_NormalMode	    = keyboard.NormalMode;
                    profile.Illumi_IdleMode	        = keyboard.IdleMode;
                    profile.Illumi_IdleEnterTime    = keyboard.IdleEnterTime;

                    // Relies on the order of R3_KeyboardGx1Generation: GX1P and every generation
                    // after it get four per-index illumination parameters.
                    if( keyboard.keyboardGx1Generation >= KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P )
                    {
                        profile.IllumiParam     = new KeyboardEntryR3.GX1P_IllumiParam[4];
                        for (int index = 0; index < profile.IllumiParam.Length; index++)
                        {
                            keyboard.GX1_GetIllumiParam( index, out profile.IllumiParam[index] );
                        }
                    }
                }

                // support level setting
                profile.keyboardSupport_ApcMode             = keyboard.keyboardSupport_ApcMode;
                // All support flags and the generation are saved as they are so that Apply can
                // compare them with the target keyboard.
                profile.keyboardSupport_ApcUserCustom       = keyboard.keyboardSupport_ApcUserCustom;
                profile.keyboardSupport_ShortcutKey         = keyboard.keyboardSupport_ShortcutKey;
                profile.keyboardSupport_KillSwitchEdit      = keyboard.keyboardSupport_KillSwitchEdit;
                profile.keyboardSupport_3rdGenAPC           = keyboard.keyboardSupport_3rdGenAPC;
                profile.keyboardSupport_3rdGenAPCdynamic    = keyboard.keyboardSupport_3rdGenAPCdynamic;
                profile.keyboardSupport_Macro               = keyboard.keyboardSupport_Macro;
                profile.keyboardSupport_HoldSwap            = keyboard.keyboardSupport_HoldSwap;
                profile.keyboardSupport_Scene               = keyboard.keyboardSupport_Scene;
                profile.keyboardSupport_KillSwitch2nd       = keyboard.keyboardSupport_KillSwitch2nd;
                profile.keyboardGx1Generation               = keyboard.keyboardGx1Generation;

                // fetch kill switch setting
                if( keyboard.keyboardSupport_ApcUserCustom == true )
                {
                    // Without kill switch editing only the single on/off setting is saved; with
                    // it, 8 parameter entries when kill switch 2nd is supported and 2 otherwise.
                    if( keyboard.keyboardSupport_KillSwitchEdit == false )
                    {
                        keyboard.R3_GetKillSwitchSetting(out profile.ApcKillSwitch);
                    }
                    else
                    {
                        int killSwitchParamSum;

                        if( keyboard.keyboardSupport_KillSwitch2nd == true )
                        {
                            killSwitchParamSum  = 8;
                        }
                        else
                        {
                            killSwitchParamSum  = 2;
                        }

                        profile.KillSwitchParam = new KeyboardEntryR3.GX1_KillSwitchParam[killSwitchParamSum];
                        for (int index = 0; index < profile.KillSwitchParam.Length; index++)
                        {
                            keyboard.GX1_GetKillSwitchParam( index, out profile.KillSwitchParam[index] );
                        }
                    }
                }

                // fetch APC setting
                if( keyboard.keyboardSupport_ApcUserCustom == true || keyboard.keyboardSupport_3rdGenAPC )
                {
                    // Sixteen APC user custom entries are saved when the keyboard supports either
                    // user custom APC or 3rd gen APC.
                    profile.ApcUserCustomParam  = new KeyboardEntryR3.R3_ApcUserCustomParam[16];
                    for( int index = 0; index < profile.ApcUserCustomParam.Length; index++ )
                    {
                        keyboard.R3_GetApcUserCustomSetting( index, out profile.ApcUserCustomParam[index] );
                    }
                }

                // fetch shortcut key setting
                if( keyboard.keyboardSupport_ShortcutKey == true )
                {
                    // Sixteen shortcut key entries, fetched by index.
                    profile.ShortcutKeyParam    = new KeyboardEntryR3.R3_ShortcutKeyParam[16];
                    for( int index = 0; index < profile.ShortcutKeyParam.Length; index++ )
                    {
                        keyboard.R3_GetShortcutKeySettings(index, out profile.ShortcutKeyParam[index]);
                    }
                }

                // fetch hold swap tap time
                if ( keyboard.keyboardSupport_HoldSwap == true)
                {
                    profile.HoldSwapTapTime = keyboard.HoldSwapTapTime;
                }

                // fetch Scene param
                if ( keyboard.keyboardSupport_Scene == true)
                {
                    // Both the selected scene index and the scene parameter set are saved, so
                    // Apply can check the index against the saved parameters.
                    keyboard.GX1_GetSceneSelect(out profile.SceneSelect);
                    keyboard.GX1_GetSceneParam(out profile.SceneParam);
                }


                // The entry name ties the data to keyboardType; Read and Contains build the same
                // name, so a profile is found only under the type it was written with.
                string fileSign = "profile." + keyboardType + ".xml";

                rc = LibUtil.SaveProfile<UserProfileR3_File>(filePath, ref profile, fileSign);
            }
            catch
            {
                // Any exception, whether from the keyboard getters or from saving, is reported
                // only as a write error.
                rc = LibParam.AppError.FileWrite;
            }

            return rc;
        }                       // end of Write method

        /// <summary>
        /// Read profile from file
        /// </summary>
        /// <param name="filePath">file path for profile file</param>
        /// <param name="profile">profile contents</param>
        /// <returns>result</returns>
        public static LibParam.AppError Read(String filePath, string keyboardType, out UserProfileR3_File profile )
        {
            // Must match the entry name Write used for this keyboard type.
            string fileSign = "profile." + keyboardType + ".xml";

            LibParam.AppError rc = LibUtil.LoadProfile<UserProfileR3_File>(filePath, out profile, fileSign);
            
            if( rc == LibParam.AppError.NoError )
            {
                // Verify returns NoError for every profile, and its result is not used here.
                Verify( ref profile );

                // Only Name and Comment are unescaped. KeyboardType, DeviceName and the slot names
                // stay escaped, which Apply relies on: it compares KeyboardType in escaped form
                // and unescapes the other two itself.
                profile.Name    = Uri.UnescapeDataString(profile.Name);
                profile.Comment = Uri.UnescapeDataString(profile.Comment);
            }

            return rc;
        }                       // end of Read method

        /// <summary>
        /// check file contains the data of the keyboard
        /// </summary>
        /// <param name="filePath">file path for data storage</param>
        /// <param name="keyboardType">keyboard type</param>
        /// <returns>true=contains</returns>
        public static bool Contains(String filePath, string keyboardType)
        {
            bool rc = false;

            // A missing file gives false without being opened; otherwise ZipUtil decides whether
            // the archive holds the entry for this keyboard type.
            if (File.Exists(filePath) == true)
            {
                string fileSign = "profile." + keyboardType + ".xml";

                rc = ZipUtil.Contains(filePath, fileSign);
            }

            return rc;
        }                       // end of contains

        /// <summary>
        /// verify profile object
        /// </summary>
        /// <param name="profile">target profile object</param>
        /// <returns>result</returns>
        public static LibParam.AppError Verify(ref UserProfileR3_File profile)
        {
            LibParam.AppError rc = LibParam.AppError.NoError;

            return rc;
        }                       // end of verify

        /// <summary>
        /// Searches the keyboard's KeytopList for the first keytop whose Type and Code equal those
        /// of profile entry index, and returns its position, or -1 when none matches. For example,
        /// a Button entry with Code 30 maps to whichever keyboard keytop has that same pair,
        /// wherever it sits in either list.
        /// </summary>
        private static int GetKeytopIndex(ref KeyboardEntryR3 keyboard, ref UserProfileR3_File profile, int index)
        {
            int rc = -1;

            UserProfileR3_File.KeytopEntry key = profile.keytopList[index];

            for (int index2 = 0; index2 < keyboard.KeytopList.Count(); index2++)
            {
                // if type and code are same, found
                if (keyboard.KeytopList[index2].Type == key.Type && keyboard.KeytopList[index2].Code == key.Code)
                {
                    rc = index2;
                    break;
                }
            }

            return rc;
        }

        /// <summary>
        /// apply profile object to the device
        /// </summary>
        /// <param name="keyboard">target keyboard object</param>
        /// <param name="profile">profile contents</param>
        /// <param name="enableFunction">enable writable function</param>
        /// <returns></returns>
        public static LibParam.AppError Apply(ref KeyboardEntryR3 keyboard, UserProfileR3_File profile, Dictionary<LibParam.ProfileEntry, Boolean> enableFunction)
        {
            LibParam.AppError rc = LibParam.AppError.NoError;

            // check keyboard type
            if (profile.KeyboardType != Uri.EscapeUriString(keyboard.keyboardLayoutType.ToString()))
            {
                rc = LibParam.AppError.ERR_KEYBOARD_UNMATCH;
            }

            // check device status
            if (AppParam.Device == null || (AppParam.Device is KeyboardEntryR3) == false)
            {
                rc = LibParam.AppError.ERR_KEYBOARD_UNMATCH;
            }

            // support level check
            if (profile.keyboardSupport_ApcUserCustom == true && keyboard.keyboardSupport_ApcUserCustom == false ||
                profile.keyboardSupport_ShortcutKey == true && keyboard.keyboardSupport_ShortcutKey == false ||
                profile.keyboardSupport_3rdGenAPC == true && keyboard.keyboardSupport_3rdGenAPC == false ||
                profile.keyboardSupport_3rdGenAPCdynamic == true && keyboard.keyboardSupport_3rdGenAPCdynamic == false ||
                profile.keyboardSupport_Macro == true && keyboard.keyboardSupport_Macro == false ||
                profile.keyboardSupport_HoldSwap == true && keyboard.keyboardSupport_HoldSwap == false ||
                profile.keyboardSupport_Scene == true && keyboard.keyboardSupport_Scene == false ||
                profile.keyboardSupport_KillSwitch2nd == true && keyboard.keyboardSupport_KillSwitch2nd == false ||
                profile.keyboardGx1Generation != keyboard.keyboardGx1Generation )
            {
                // A feature the profile uses but the keyboard lacks causes rejection. The reverse
                // is allowed: a keyboard with more features than the profile passes, while the
                // generation must be the same.
                rc = LibParam.AppError.ERR_KEYBOARD_UNMATCH;
            }

            // Everything below runs only after every check passed. The later sections do not test
            // rc again, so the macro, illumination and following steps run even after a failed
            // device name, slot or keytop step.
            if( rc == LibParam.AppError.NoError )
            {
                string tempStr;
                int keytopIndex;

                if( rc == LibParam.AppError.NoError )
                {
                    // Stored escaped by Write, so it is unescaped before it is sent.
                    tempStr = Uri.UnescapeDataString(profile.DeviceName);
                    rc = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.DeviceName, tempStr);
                }

                // write slot name
                if (keyboard.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
                {
                    // An empty or missing slot list, as written for a non-Hybrid keyboard, leaves
                    // the keyboard's slot names unchanged.
                    if (profile.Slot != null && profile.Slot.Length != 0)
                    {
                        // Stops at the first failed write. Entries past the fourth are skipped
                        // because only four slot names exist. Names are written as Slot1 +
                        // index, so they are taken in that order.
                        for (int index = 0; rc == LibParam.AppError.NoError && index < profile.Slot.Length; index++)
                        {
                            if (index < 4)
                            {
                                tempStr = Uri.UnescapeDataString(profile.Slot[index]);
                                rc = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot1 + index, tempStr);
                            }
                        }
                    }
                }


                if (rc == LibParam.AppError.NoError)
                {
                    // Each profile keytop is mapped to its position on the keyboard before
                    // anything is changed. Entries that map to -1 are skipped below, so keytops
                    // the target lacks are ignored.
                    int[] keytopIndexTable = new int[profile.keytopList.Count()];
                    for (int index = 0; index < keytopIndexTable.Count(); index++)
                    {
                        keytopIndexTable[index] = GetKeytopIndex(ref keyboard, ref profile, index);
                    }

                    // check keytop setting
                    for (int index = 0; index < profile.keytopList.Count(); index++)
                    {
                        if( (keytopIndex = keytopIndexTable[index]) != -1 )
                        {
                            // apc check
                            if (keyboard.KeytopList[keytopIndex].Type == LibParam.KeytopEntryType.Button)
                            {
                                // Levels 0 and 1 are copied for every Button keytop; keytops of
                                // other types keep their APC levels.
                                keyboard.KeytopList[keytopIndex].ApcLevel[0] = profile.keytopList[index].ApcLevel[0];
                                keyboard.KeytopList[keytopIndex].ApcLevel[1] = profile.keytopList[index].ApcLevel[1];

                                if (profile.keyboardSupport_3rdGenAPC && keyboard.keyboardSupport_3rdGenAPC)
                                {
                                    // A profile written from a keyboard with 3rd gen APC holds
                                    // four levels; the length check protects against shorter
                                    // arrays.
                                    if (profile.keytopList[index].ApcLevel.Count() >= 4)
                                    {
                                        keyboard.KeytopList[keytopIndex].ApcLevel[2] = profile.keytopList[index].ApcLevel[2];
                                        keyboard.KeytopList[keytopIndex].ApcLevel[3] = profile.keytopList[index].ApcLevel[3];
                                    }
                                }
                            }
                            // end of apc check

                            if (profile.keytopList[index].KeyMapping.Count() >= 4)
                            {
                                // Sides A and B need a mapping of at least four entries. These
                                // calls pass false, and the sides are sent later by the
                                // R3_ApplyKeyCode calls after the loop. The index comes from the
                                // target keytop's Code - 1, the same as in Write.
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Normal, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[0], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Function, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[1], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Normal, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[2], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Function, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[3], false);
                            }

                            // Sides C and D need 3rd gen APC on both profile and keyboard and an
                            // 8-entry mapping, which is the layout Write produces for such
                            // keyboards.
                            if (profile.keyboardSupport_3rdGenAPC && keyboard.keyboardSupport_3rdGenAPC && profile.keytopList[index].KeyMapping.Count() >= 8)
                            {
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Normal, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[4], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Function, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[5], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Normal, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[6], false);
                                keyboard.R3_SetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Function, keyboard.KeytopList[keytopIndex].Code - 1, profile.keytopList[index].KeyMapping[7], false);
                            }

                            // set hold swap
                            if (keyboard.keyboardSupport_HoldSwap && profile.keyboardSupport_HoldSwap && keyboard.KeytopList[keytopIndex].HoldSwap != null && profile.keytopList[index].HoldSwap != null)
                            {
                                // Copies only the part both arrays share: 6 profile flags into a
                                // keytop with 4 copies the first 4, and 2 flags into a keytop with
                                // 4 leaves the last 2 as they were.
                                for (int index2 = 0; index2 < profile.keytopList[index].HoldSwap.Length; index2++ )
                                {
                                    if( index2 < keyboard.KeytopList[keytopIndex].HoldSwap.Length )
                                    {
                                        keyboard.KeytopList[keytopIndex].HoldSwap[index2]   = profile.keytopList[index].HoldSwap[index2];
                                    }
                                }
                            }

                            // set X1 specific settings
                            if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
                            {
                                // A profile from a non-X1 keyboard holds no mash assist data, so a
                                // null value leaves the keyboard's setting in place.
                                if (profile.keytopList[index].MashAssist != null)
                                {
                                    keyboard.KeytopList[keytopIndex].MashAssist = profile.keytopList[index].MashAssist;
                                }

                                // The effect fields are copied without a null check; on X1
                                // keyboards they are sent after the loop by Send_KeybuttonEffect
                                // and Send_KeybuttonAction.
                                keyboard.KeytopList[keytopIndex].KeyEffect            = profile.keytopList[index].KeyEffect;
                                keyboard.KeytopList[keytopIndex].KeyEffectAction      = profile.keytopList[index].KeyEffectAction;
                                keyboard.KeytopList[keytopIndex].KeyEffectColor       = profile.keytopList[index].KeyEffectColor;
                            }
                        }
                    }      // end of keytop checking loop

                    // apply key code to the keyboard
                    keyboard.R3_ApplyApcLevel();
                    // APC levels set in the loop are sent first, then each keymap side. C and D
                    // are sent under the same condition used when they were set.
                    keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Normal);
                    keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Function);
                    keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Normal);
                    keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Function);
                    if (profile.keyboardSupport_3rdGenAPC && keyboard.keyboardSupport_3rdGenAPC)
                    {
                        keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Normal);
                        keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Function);
                        keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Normal);
                        keyboard.R3_ApplyKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Function);
                    }

                    // set effect and action
                    if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 )
                    {
                        // rc ends up with the result of Send_KeybuttonAction, which replaces that
                        // of the effect send.
                        rc = keyboard.Send_KeybuttonEffect();
                        rc = keyboard.Send_KeybuttonAction();
                    }
                }                               // end of keytop setting process

                // set macro settings
                if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 || (profile.keyboardSupport_Macro == true && keyboard.keyboardSupport_Macro == true))
                {
                    // The macro enable flag is sent before the slots are written, and at most
                    // eight entries are taken even if the file holds more.
                    keyboard.MacroEnable = profile.MacroEnable;
                    keyboard.Send_MacroSettings();

                    if (profile.MacroParam != null)
                    {
                        for (int index = 0; index < profile.MacroParam.Length && index < 8; index++)
                        {
                            keyboard.X1_SetMacro(index, profile.MacroParam[index]);
                        }
                    }
                }

                // set effect and action
                if( keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
                {
                    if (profile.EffectParam != null)
                    {
                        // At most six effect and six action categories are written, matching the
                        // counts Write saves.
                        for (int index = 0; index < profile.EffectParam.Length && index < 6; index++)
                        {
                            keyboard.X1_SetIlmEditEffect(index, profile.EffectParam[index]);
                        }
                    }

                    if (profile.ActionParam != null)
                    {
                        for (int index = 0; index < profile.ActionParam.Length && index < 6; index++)
                        {
                            keyboard.X1_SetIlmEditAction(index, profile.ActionParam[index]);
                        }
                    }

                    keyboard.IllumiBrightness       = profile.Illumi_Brightness;
                    keyboard.CapsLockKeyLink        = profile.Illumi_CapsLockKeyLink;
                    keyboard.CapsLockColor          = profile.Illumi_CapsLockColor;
                    keyboard.ScrollLockKeyLink      = profile.Illumi_ScrollLockKeyLink;
                    keyboard.ScrollLockColor        = profile.Illumi_ScrollLockColor;

                    // IsEnableItem filters out values the target keyboard does not accept; a
                    // rejected value keeps the keyboard's current power-on effect.
                    keyboard.IllumiPowerOnEffect    = keyboard.IsEnableItem(profile.Illumi_PowerOnEffect) ? profile.Illumi_PowerOnEffect : keyboard.IllumiPowerOnEffect;

                    // Brightness, lock-key links, colors and the power-on effect go out here; the
                    // normal and idle settings that follow are sent later by
                    // Send_IllumiLightSettings.
                    keyboard.Send_IllumiBasicSettings();

                    keyboard.NormalMode	        = keyboard.IsEnableItem(profile.Illumi_NormalMode) ? profile.Illumi_NormalMode : keyboard.NormalMode;
                    keyboard.IdleMode	        = keyboard.IsEnableItem(profile.Illumi_IdleMode) ? profile.Illumi_IdleMode : keyboard.IdleMode;
                    keyboard.IdleEnterTime      = profile.Illumi_IdleEnterTime;

                    if (keyboard.keyboardGx1Generation >= KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P && profile.IllumiParam != null )
                    {
                        for (int index = 0; index < profile.IllumiParam.Length; index++)
                        {
                            // Reads the keyboard's current parameter for this index and replaces
                            // only NormalMode and IdleMode, so its other fields keep their present
                            // values; a mode the keyboard rejects is kept as well.
                            KeyboardEntryR3.GX1P_IllumiParam illuminationParam = new KeyboardEntryR3.GX1P_IllumiParam();
                            keyboard.GX1_GetIllumiParam(index, out illuminationParam);
                            illuminationParam.NormalMode   = keyboard.IsEnableItem( profile.IllumiParam[index].NormalMode ) ? profile.IllumiParam[index].NormalMode : illuminationParam.NormalMode;
                            illuminationParam.IdleMode	    = keyboard.IsEnableItem( profile.IllumiParam[index].IdleMode ) ? profile.IllumiParam[index].IdleMode : illuminationParam.IdleMode;
                            
                            keyboard.GX1_SetIllumiParam( index, illuminationParam );
                        }
                    }

                    // rc now holds the result of this send, replacing any earlier result from the
                    // keytop step.
                    rc = keyboard.Send_IllumiLightSettings();
                }

                // set apc user custom
                if (keyboard.keyboardSupport_ApcUserCustom && profile.keyboardSupport_ApcUserCustom && keyboard.keyboardSupport_KillSwitchEdit == profile.keyboardSupport_KillSwitchEdit)
                {
                    // This step runs only when both sides support user custom APC and agree on
                    // kill switch editing, so the profile holds the matching form: the single
                    // flag, or the parameter array.
                    if (keyboard.keyboardSupport_KillSwitchEdit == false)
                    {
                        keyboard.R3_SetKillSwitchSetting(profile.ApcKillSwitch);
                    }
                    else
                    {
                        // Writes as many parameters as the profile holds, 2 or 8 depending on
                        // whether the source keyboard supports kill switch 2nd.
                        for (int index = 0; index < profile.KillSwitchParam.Length; index++)
                        {
                            keyboard.GX1_SetKillSwitchParam(index, profile.KillSwitchParam[index]);
                        }
                    }
                }

                // Both sides must share user custom APC or share 3rd gen APC, while Write saves
                // these entries when the source keyboard had either feature.
                if ((keyboard.keyboardSupport_ApcUserCustom && profile.keyboardSupport_ApcUserCustom) || (keyboard.keyboardSupport_3rdGenAPC && profile.keyboardSupport_3rdGenAPC))
                {
                    if (profile.ApcUserCustomParam != null)
                    {
                        for (int index = 0; index < profile.ApcUserCustomParam.Length; index++)
                        {
                            // apply immidiately 
                            keyboard.R3_SetApcUserCustomSetting(index, profile.ApcUserCustomParam[index], true);
                        }
                    }
                }

                // set shortcut key setting
                if(keyboard.keyboardSupport_ShortcutKey && profile.keyboardSupport_ShortcutKey )
                {
                    if( profile.ShortcutKeyParam != null )
                    {
                        // Writes every saved shortcut entry by index, normally the sixteen Write
                        // stores.
                        for (int index = 0; index < profile.ShortcutKeyParam.Length; index++ )
                        {
                            keyboard.R3_SetShortcutKeySettings(index, profile.ShortcutKeyParam[index]);
                        }
                    }
                }

                // set hold swap setting
                if (keyboard.keyboardSupport_HoldSwap && profile.keyboardSupport_HoldSwap && keyboard.HoldSwapTapTime != null && profile.HoldSwapTapTime != null )
                {
                    // Copies only the part both arrays share, the same way as the per-keytop hold
                    // swap flags.
                    for (int index = 0; index < profile.HoldSwapTapTime.Length; index++)
                    {
                        if( index < keyboard.HoldSwapTapTime.Length )
                        {
                            keyboard.HoldSwapTapTime[index] = profile.HoldSwapTapTime[index];
                        }
                    }
                }

                // set scene setting
                if (keyboard.keyboardSupport_Scene && profile.SceneParam != null && 0 <= profile.SceneSelect && profile.SceneSelect < profile.SceneParam.Param.Length)
                {
                    // SceneSelect has already been checked against SceneParam.Param: with three
                    // scenes, only 0 to 2 pass. The parameters are set before the selection.
                    keyboard.GX1_SetSceneParam(profile.SceneParam);
                    keyboard.GX1_SetSceneSelect(profile.SceneSelect);
                    // The scene display is refreshed only when the application's main window is a
                    // MainWindow.
                    MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (mainWindow != null)
                    {
                        // Re-display Scene Param
                        mainWindow.Update_SceneParam(profile.SceneSelect);
                    }
                }

                // Rebuilds the control panel after every apply that passed the checks, whatever
                // the later steps returned, so it shows the settings just written.
                MainWindow _mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                if (_mainWindow != null)
                {
                    _mainWindow.InitControlPanel();
                }
            }

            return rc;
        }                       // end of profile apply process
        #endregion
    }
}
