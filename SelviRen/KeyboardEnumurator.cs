/*
 * Discovers supported keyboards and mice among attached HID interfaces and keeps that device list
 * current. EnumDeviceProfile loads the profile files from two folders into the static
 * TargetProfileList. GetDevicePathList walks the system's HID interfaces and keeps those matching
 * a profile or the R3 family rule. SyncDeviceList then fills in model numbers and profiles and
 * sorts the result. A 100 ms polling timer, Windows device-change messages and a delayed retry
 * task all raise DeviceListChanged, which tells subscribers to rebuild the list; InitUsbHandler
 * must run first because those paths dispatch through the stored Application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using static SelviRen.DeviceEntryR3;
using static SelviRen.KeyboardEntryR3;
using static SelviRen.KeyboardProfile;
using static SelviRen.Win32Api;

namespace SelviRen
{
    public class KeyboardEnumurator
    {
        /// <summary>
        /// Set only by InitUsbHandler; its Dispatcher marshals DeviceListChanged raised from
        /// device-change messages and the retry task back to the UI thread.
        /// </summary>
        private Application App;
        // 検出対象リスト
        public static DeviceProfile[] TargetProfileList = new KeyboardProfile[0];
        /// <summary>
        /// When true, isTargetDevice tries the R3 family rule first, and that rule needs no loaded
        /// profile.
        /// </summary>
        private bool IsIncludeR3Device;

        /// <summary>
        /// Minimum profile version accepted by EnumDeviceProfile; it is compared against the number
        /// parsed from each profile's version string.
        /// </summary>
        public static double SupportKeyboardProfileVersion = 1002;
        // 現在接続しているキーボード
        public static IDeviceEntry CnnectedDevice = new KeyboardEntry();

        /// <summary>
        /// Read without the lock by the retry task and HwndHandler, so clearing it in EndPolling
        /// also ends pending retries.
        /// </summary>
        private bool isPolling;
        private DispatcherTimer mPollingTimer = new DispatcherTimer();
        /// <summary>
        /// Milliseconds since DateTime ticks began; PollingTimerFunction uses it to space list
        /// refreshes at least 3000 ms apart.
        /// </summary>
        private long lastPollingTime;

        private object isPollingLock = new object();
        private object profileEnumLock = new object();
        private string appWorkPath;
        private string KeyboardProfileExt = ".key";
        private string MouseProfileExt = ".mou";
        /// <summary>
        /// Sentinel returned for R3 family devices; it is not an index into TargetProfileList, so
        /// callers must test for it before indexing.
        /// </summary>
        private const int R3_PROFILE_INDEX = 99999;
        /// <summary>
        /// Static retry counter shared by every callDeviceListChangedFild task; resetting it
        /// restarts the count for any loop that is already running.
        /// </summary>
        private static int findLoop = 0;

        public event DeviceListChangedHnadler DeviceListChanged;
        public delegate void DeviceListChangedHnadler(bool autoDetect);

        public KeyboardEnumurator(
            string iAppWorkPath,
            string iKeyboardProfileExt,
            string iMouseProfileExt,
            bool iIsIncludeR3Device
            )
        {
            isPolling = false;
            DeviceListChanged = null;

            appWorkPath = iAppWorkPath;
            KeyboardProfileExt = iKeyboardProfileExt;
            MouseProfileExt = iMouseProfileExt;
            IsIncludeR3Device = iIsIncludeR3Device;

            // Profiles are loaded without image checks, so TargetProfileList is filled before any
            // enumeration runs.
            EnumDeviceProfile(false);
        }
        ~KeyboardEnumurator()
        {
            EndPolling();
        }

        /// <summary>
        /// デバイスプロファイルの一覧化
        /// </summary>
        public LibParam.AppError EnumDeviceProfile(bool verifyProfile)
        {
            // The first load error stops the loop that follows, and this value is returned to the
            // caller, but the profiles accepted before that error are still published.
            var iRtn = LibParam.AppError.NoError;

            // プロファイル抽出
            var fList = new List<string>();

            List<string> profile1 = new List<string>();
            List<string> profile2 = new List<string>();

            if (profile1 != null)
            {
                // Collects keyboard and mouse profile files from the shared application data
                // folder under appWorkPath; each list is sorted by path.
                var tempa = LibUtil.GetFiles(LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) + appWorkPath);
                var tempa_Ex = from file1 in tempa
                               where string.Compare(Path.GetExtension(file1), KeyboardProfileExt) == 0 || string.Compare(Path.GetExtension(file1), MouseProfileExt) == 0
                               select file1;
                profile1 = tempa_Ex.ToList();
                profile1.Sort();
            }

            profile2 = new List<string>();
            if (profile2 != null)
            {
                var tempb = LibUtil.GetFiles(LibUtil.GetApplicationFolderPath() + "Profile\\");
                var tempb_Ex = from file1 in tempb
                               where string.Compare(Path.GetExtension(file1), KeyboardProfileExt) == 0 || string.Compare(Path.GetExtension(file1), MouseProfileExt) == 0
                               select file1;
                profile2 = tempb_Ex.ToList();
                profile2.Sort();
            }

            // Files from the application's Profile folder come first, so a later shared-data file
            // with the same model number and the same version loses to the built-in one.
            fList.Clear();
            for (int i = 0; i < profile2.Count; i++)
            {
                fList.Add(profile2[i]);
            }
            for (int i = 0; i < profile1.Count; i++)
            {
                fList.Add(profile1[i]);
            }

            var lProfList = new List<DeviceProfile>();
            for (int i = 0; iRtn == LibParam.AppError.NoError && i < fList.Count; i++)
            {
                DeviceProfile tempProfile = null;
                // プロファイル読み込み
                if (string.Compare(Path.GetExtension(fList[i]), KeyboardProfileExt) == 0)
                {
                    KeyboardProfile tempKeyboardProfile = null;
                    iRtn = LibUtil.LoadProfile<KeyboardProfile>(fList[i], out tempKeyboardProfile, null);
                    tempProfile = tempKeyboardProfile;
                }
                else if (string.Compare(Path.GetExtension(fList[i]), MouseProfileExt) == 0)
                {
                    MouseProfile tempMouseProfile = null;
                    iRtn = LibUtil.LoadProfile<MouseProfile>(fList[i], out tempMouseProfile, null);
                    tempProfile = tempMouseProfile;
                }
                if (iRtn == LibParam.AppError.NoError)
                {
                    // The version string is split on underscores and fields 1 to 3 are joined as
                    // major, three-digit minor and a fraction; for example "x_1_2_3" gives
                    // "1002.3", that is 1002.3, which passes the 1002 minimum. Field 0 is ignored.
                    string[] ss = tempProfile.ProfileVersion.Split('_');
                    tempProfile.dProfileVersion = LibUtil.DoubleParse(string.Format("{0}{1:D3}.{2}", int.Parse(ss[1]), int.Parse(ss[2]), int.Parse(ss[3])));
                    if (tempProfile.dProfileVersion >= SupportKeyboardProfileVersion)
                    {   // サポートするプロファイルか
                        var isNew = true;
                        // Duplicates are matched by model number ignoring case; an older
                        // registered entry is removed and the new one is added, otherwise the new
                        // one is dropped.
                        for (int j = 0; j < lProfList.Count; j++)
                        {
                            if (string.Compare(lProfList[j].ModelNumber, tempProfile.ModelNumber, true) == 0)
                            {   // 重複したプロファイルが登録されている
                                if (lProfList[j].dProfileVersion < tempProfile.dProfileVersion)
                                {   // 新しいものを優先
                                    lProfList.Remove(lProfList[j]);
                                    break;
                                }
                                else
                                {
                                    isNew = false;
                                }
                            }
                        }
                        if (isNew)
                        {
                            tempProfile.ProfilePath = fList[i];
                            lProfList.Add(tempProfile);
                        }
                    }
                }
            }

            // キーボードプロファイルの存在確認
            if (verifyProfile)
            {
                // Profiles whose images fail to load are removed; i is decremented so the element
                // that slides into the same index is still checked.
                for (int i = 0; i < lProfList.Count; i++)
                {
                    BitmapImage keyboardImage = null;
                    BitmapImage logoImage = null;
                    Dictionary<string, BitmapImage> ImgDict = null;
                    if (lProfList[i] is KeyboardProfile && (lProfList[i] as KeyboardProfile).GetKeyboardImage(out keyboardImage, out logoImage) != LibParam.AppError.NoError)
                    {  // キーボード画像が不正
                        lProfList.Remove(lProfList[i--]);
                    }
                    else if (lProfList[i] is MouseProfile && (lProfList[i] as MouseProfile).LoadMouseTabImages(out ImgDict) != LibParam.AppError.NoError)
                    {  // マウス画像が不正
                        lProfList.Remove(lProfList[i--]);
                    }
                }
            }

            // 検出対象にセット
            lock (profileEnumLock)
            {
                // Swapped as a whole array under profileEnumLock, so GetDevicePathList never sees
                // a half-built list while it enumerates.
                TargetProfileList = lProfList.ToArray();
            }

            return iRtn;
        }

        /// <summary>
        /// Returns the index of the first profile whose pathHeader, VID_, PID_ and MI_ strings all
        /// appear in the device path (checked with LibUtil.ContainsI), or -1 when none does.
        /// </summary>
        private int GetTargetEndtryIndex(string path, string pathHeader)
        {
            int rtn = -1;

            for (int i = 0; i < TargetProfileList.Count(); i++)
            {
                DeviceProfile targetEndtry = TargetProfileList[i];

                var vidString = "VID_" + targetEndtry.VendorID;
                var pidString = "PID_" + targetEndtry.ProductID;
                var miString = "MI_" + targetEndtry.InterfaceID;

                if (LibUtil.ContainsI(path, pathHeader) &&
                    LibUtil.ContainsI(path, vidString) &&
                    LibUtil.ContainsI(path, pidString) &&
                    LibUtil.ContainsI(path, miString)
                )
                {
                    rtn = i;
                    break;
                }
            }

            return rtn;
        }

        /// <summary>
        /// Recognises R3 family devices by fixed vendor, product-prefix and interface markers, with
        /// different markers for Bluetooth LE paths. It returns R3_PROFILE_INDEX only when the four
        /// hex digits after the product marker lie in 0x0300 to 0x0330, otherwise -1.
        /// </summary>
        private int R3_GetTargetEndtryIndex(string path, string pathHeader)
        {
            int rtn = -1;

            if (LibUtil.ContainsI(path, pathHeader))
            {
                var vidString = "VID_0853";
                var pidString = "PID_03";
                var miString = "MI_02";
                if (isBleConnect(path))
                {
                    vidString = "vid&020853";
                    pidString = "pid&03";
                    miString = "col06";
                }

                if (LibUtil.ContainsI(path, vidString) &&
                    LibUtil.ContainsI(path, pidString) &&
                    LibUtil.ContainsI(path, miString))
                {
                    //USBの場合   VID_{4}\U{6}_PID_{4}&MI_{2}         
                    //BLEの場合	vid&020853_pid&xx
                    var pid = int.Parse(path.Substring(path.ToUpper().IndexOf(pidString.ToUpper()) + 4, 4),
                        System.Globalization.NumberStyles.HexNumber);
                    if (0x0300 <= pid && pid <= 0x0330)
                    {
                        rtn = R3_PROFILE_INDEX;
                    }
                }
            }

            return rtn;
        }

        /// <summary>
        /// HIDハンドルから対象機器のチェック
        /// </summary>
        private int isTargetDevice(string path)
        {
            int rtn = -1;
            int index;

            if (IsIncludeR3Device)
            {
                index = R3_GetTargetEndtryIndex(path, "HID#");
                if (index != -1)
                {
                    return index;
                }
            }

            index = GetTargetEndtryIndex(path, "HID#");
            if (index != -1)
            {
                var usbHandler = CreateFile(path, 0xC0000000, 0x00000003, IntPtr.Zero, 0x00000003, 0, IntPtr.Zero);
                if (usbHandler != null && !usbHandler.IsInvalid)
                {
                    HIDD_ATTRIBUTES attr = new HIDD_ATTRIBUTES(); ;
                    if (HidD_GetAttributes(usbHandler, ref attr))
                    {
                        var target = TargetProfileList[index];
                        var targetVid = short.Parse(target.VendorID, System.Globalization.NumberStyles.AllowHexSpecifier);
                        var targetPid = short.Parse(target.ProductID, System.Globalization.NumberStyles.AllowHexSpecifier);
                        if (attr.VendorID == targetVid && attr.ProductID == targetPid)
                        {
                            var hid = new IntPtr();
                            if (HidD_GetPreparsedData(usbHandler, ref hid))
                            {
                                rtn = index;

                                // Preparsed data is only used as a success test here, so it is
                                // freed at once.
                                HidD_FreePreparsedData(ref hid);
                            }
                        }
                    }
                    // Closed whether or not the attribute checks passed, so no handle outlives
                    // this call.
                    usbHandler.Close();
                }
            }

            return rtn;
        }


        /// <summary>
        /// One discovered interface; ModelNumber and Profile stay null for R3 family and
        /// multi-device models until SyncDeviceList resolves them.
        /// </summary>
        public class KeyboardEnumEntry
        {
            public bool isEnable;
            public string DevicePath;
            public string ModelNumber;   // プロパイルから取得
            public DeviceProfile Profile;   // プロファイル
        }
        /// <summary>
        /// デバイス一覧を作成
        /// </summary>
        public List<KeyboardEnumEntry> GetDevicePathList()
        {
            List<KeyboardEnumEntry> newDeviceList = new List<KeyboardEnumEntry>();

            newDeviceList.Clear();

            // Holding profileEnumLock keeps TargetProfileList fixed, so the indices returned by
            // isTargetDevice stay valid for the whole enumeration.
            lock (profileEnumLock)
            {
                var hidGuid = new Guid();
                HidD_GetHidGuid(ref hidGuid);
                // DIGCF_PRESENT | DIGCF_ALLCLASSES | DIGCF_DEVICEINTERFACE
                var devicesSet = SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, 0x00000016);

                uint count = 0;
                // Interfaces are requested by increasing index until SetupDiEnumDeviceInterfaces
                // fails, which ends the enumeration.
                while (true)
                {
                    var data = new SP_DEVICE_INTERFACE_DATA();
                    data.cbSize = Marshal.SizeOf(data);
                    if (!SetupDiEnumDeviceInterfaces(devicesSet, IntPtr.Zero, ref hidGuid, count, ref data))
                    {
                        break;
                    }
                    uint requiredSize = 0;
                    // This first call passes no buffer and only reports the detail size needed;
                    // interfaces reporting zero are skipped.
                    SetupDiGetDeviceInterfaceDetail(devicesSet, ref data, IntPtr.Zero, 0U, ref requiredSize, IntPtr.Zero);
                    if (requiredSize > 0)
                    {
                        var detail = Marshal.AllocHGlobal((int)requiredSize);
                        // Writes the size field the detail structure needs before the second call;
                        // the device path string follows that four-byte field, which is why it is
                        // read at offset 4.
                        Marshal.WriteInt32(detail, IntPtr.Size == 4 ? 4 + Marshal.SystemDefaultCharSize : 8);
                        if (SetupDiGetDeviceInterfaceDetail(devicesSet, ref data, detail, requiredSize, ref requiredSize, IntPtr.Zero))
                        {
                            string path = Marshal.PtrToStringAuto(new IntPtr(detail.ToInt64() + 4));
                            int idx = isTargetDevice(path);
                            if (idx != -1)
                            {
                                KeyboardEnumEntry newDevice = new KeyboardEnumEntry();
                                newDevice.isEnable = true;
                                newDevice.DevicePath = path;
                                // Model number and profile are copied only for single-model
                                // profiles; the others are looked up later from the device itself
                                // in SyncDeviceList.
                                if (idx != R3_PROFILE_INDEX && !TargetProfileList[idx].MultiDeviceModel)
                                {
                                    newDevice.ModelNumber = TargetProfileList[idx].ModelNumber;
                                    newDevice.Profile = TargetProfileList[idx];
                                }

                                newDeviceList.Add(newDevice);
                            }
                        }
                        Marshal.FreeHGlobal(detail);
                    }
                    count++;
                }

                SetupDiDestroyDeviceInfoList(devicesSet);
            }
            return newDeviceList;
        }

        /// <summary>
        /// Returns the first entry whose DevicePath equals path ignoring case, or -1; a null path
        /// is compared as an empty string.
        /// </summary>
        public int GetKeybpardListIndex(ref List<KeyboardEnumEntry> searchList, string path)
        {
            int index = -1;

            path = path == null ? "" : path;

            for (int i = 0; i < searchList.Count; i++)
            {
                if (string.Compare(searchList[i].DevicePath, path, true) == 0)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }


        /// <summary>
        /// True when the model number starts with R3, R4, X1, C1 or T1; null gives false.
        /// </summary>
        public static bool isR3Device(string ModelNumber)
        {
            if (ModelNumber != null)
            {
                if (ModelNumber.IndexOf("R3") == 0 || ModelNumber.IndexOf("R4") == 0
                    || ModelNumber.IndexOf("X1") == 0
                    || ModelNumber.IndexOf("C1") == 0
                    || ModelNumber.IndexOf("T1") == 0
                    )
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// An R3 family model whose third character is 'H' counts as wireless, for example
        /// "R3HA11".
        /// </summary>
        public static bool isWirelessDevice(string ModelNumber)
        {
            bool iRtn = false;
            iRtn = (isR3Device(ModelNumber) && ModelNumber[2] == 'H') ? true : false;
            return iRtn;
        }

        public static bool isWhiteModel(ColorsRF keyboardKeytopColor)
        {
            bool iRtn = false;
            switch (keyboardKeytopColor)
            {
                case ColorsRF.White:
                case ColorsRF.Ivory:
                case ColorsRF.Brown:
                case ColorsRF.CollaboCU:
                case ColorsRF.CollaboCSB:
                case ColorsRF.CollaboCNT:
                case ColorsRF.CollaboGMCCNU:
                    iRtn = true;
                    break;
                default:
                    break;
            }

            return iRtn;
        }
        public static bool isCollabo(ColorsRF keyboardCaseColor)
        {
            bool iRtn = false;
            if (keyboardCaseColor == ColorsRF.CollaboCU
                || keyboardCaseColor == ColorsRF.CollaboCM
                || keyboardCaseColor == ColorsRF.CollaboCSB
                || keyboardCaseColor == ColorsRF.CollaboCLD
                || keyboardCaseColor == ColorsRF.CollaboCNT
                || keyboardCaseColor == ColorsRF.CollaboGMCCSZ
                || keyboardCaseColor == ColorsRF.CollaboGMZGHS
                || keyboardCaseColor == ColorsRF.CollaboGMCCNU
                || keyboardCaseColor == ColorsRF.CollaboGMZGZG
                )
            {
                iRtn = true;
            }
            return iRtn;
        }

        /// <summary>
        /// Collaboration colours get their own wallpaper except CollaboCU; non-collaboration
        /// colours give false.
        /// </summary>
        public static bool isCollaboWallpaperModel(ColorsRF keyboardCaseColor)
        {
            bool iRtn = false;
            if (isCollabo(keyboardCaseColor))
            {
                iRtn = keyboardCaseColor != ColorsRF.CollaboCU;      // CollaboCUのみ通常壁紙
            }
            return iRtn;
        }

        /// <summary>
        /// True when the device path contains the fixed interface GUID that marks a Bluetooth LE
        /// connection; the check is case-insensitive.
        /// </summary>
        public static bool isBleConnect(string devicePath)
        {
            var bleMatch = "{00001812-0000-1000-8000-00805f9b34fb}";
            return LibUtil.ContainsI(devicePath, bleMatch) ? true : false;
        }

        /// <summary>
        /// ソート比較用関数
        /// 基本的に昇順ソートを行う
        /// </summary>
        private int compare(KeyboardEnumEntry a, KeyboardEnumEntry b)
        {
            int temp = 0;

            // 優先度順に並び替え。
            // 優先度が高い方が左側(添字が小さい値)に並ぶ
            // 1.R3 > 他モデル
            var r3A = isR3Device(a.ModelNumber);
            var r3B = isR3Device(b.ModelNumber);
            if (r3A && r3B)
            {   // お互いR3
                // 2.ワイヤレス機 > 有線機(ソートするだけ)
                var wlA = isWirelessDevice(a.ModelNumber);
                var wlB = isWirelessDevice(b.ModelNumber);
                temp = (temp == 0) ? (wlA == wlB) ? 0 : (wlA ? -1 : 1) : temp;
            }
            else
            {
                // Reached when at most one side is R3; the R3 side sorts first, and two non-R3
                // entries tie here.
                temp = (temp == 0) ? (r3A == r3B) ? 0 : (r3A ? -1 : 1) : temp;
            }
            // 3.プロダクトナンバーで並び替え(ソートするだけ)
            temp = (temp == 0) ? string.Compare(a.ModelNumber, b.ModelNumber, true) : temp;
            // 4.非Bluetooth接続を優先(ソートするだけ)
            temp = (temp == 0) ? (!isBleConnect(a.DevicePath) && isBleConnect(b.DevicePath)) ? -1 : (isBleConnect(a.DevicePath) && !isBleConnect(b.DevicePath)) ? 1 : 0 : temp;
            // 5.DevicePath名で並び替え(ソートするだけ)
            temp = (temp == 0) ? string.Compare(a.DevicePath, b.DevicePath, true) : temp;
            return temp;

        }

        /// <summary>
        /// 対応モデル番号にファイル名を変換
        /// </summary>
        /// <param name="ModelNumber"></param>
        /// <param name="profilePath"></param>
        /// <returns></returns>
        public bool Get_R3ProfilePath(string ModelNumber, out string profilePath)
        {
            bool rtn = false;
            profilePath = null;

            if (ModelNumber.IndexOf("X1") == 0)
            {   // 最初にチェック必須
                profilePath = LibUtil.GetApplicationFolderPath() + "Profile\\";
                profilePath = profilePath + "X10" + ModelNumber.Substring(3, 1) + ".r3k";
                rtn = true;
            }
            else if (ModelNumber.IndexOf("R3") == 0
                || ModelNumber.IndexOf("C1") == 0
                || ModelNumber.IndexOf("T1") == 0
                )
            {
                profilePath = LibUtil.GetApplicationFolderPath() + "Profile\\";
                profilePath = profilePath
                        + (ModelNumber.IndexOf("R3S") == 0 ? "R3S" :
                          ModelNumber.IndexOf("C1") == 0 ? "C10" :
                          ModelNumber.IndexOf("T1") == 0 ? "T10" : "R30");
                profilePath = profilePath + ModelNumber.Substring(3, 1) + ".r3k";
                rtn = true;
            }
            else if (ModelNumber.IndexOf("R4") == 0)
            {
                profilePath = LibUtil.GetApplicationFolderPath() + "Profile\\";
                profilePath = profilePath + "R40";
                profilePath = profilePath + ModelNumber.Substring(3, 1) + ".r3k";
                rtn = true;
            }

            return rtn;
        }


        /// <summary>
        /// デバイスリストの同期
        /// </summary>
        /// <param name="newDeviceList"></param>
        /// <param name="oldDeviceList"></param>
        public void SyncDeviceList(
            ref List<KeyboardEnumEntry> newDeviceList,
            List<KeyboardEnumEntry> oldDeviceList
            )
        {
            // 一周前のリストから、disable設定を取得
            for (int i = 0; i < oldDeviceList.Count; i++)
            {
                // Carries the enable flag and model number of a device still present into the new
                // list, so a disabled device stays disabled and its model is not queried again.
                var index = GetKeybpardListIndex(ref newDeviceList, oldDeviceList[i].DevicePath);
                if (index != -1)
                {
                    newDeviceList[index].isEnable = oldDeviceList[i].isEnable;
                    newDeviceList[index].ModelNumber = oldDeviceList[i].ModelNumber;
                }
            }

            var newDeviceListPar = newDeviceList;

            // Each iteration touches only its own element, so the entries can be resolved in
            // parallel; TargetProfileList is only read here.
            Parallel.For(0, newDeviceList.Count, i =>
            {
                if (newDeviceListPar[i].isEnable)
                {   // 有効なデバイスのみ
                    if (newDeviceListPar[i].ModelNumber == null || newDeviceListPar[i].ModelNumber == "")
                    {
                        LibParam.AppError iRtn = LibParam.AppError.NoError;
                        var keyboardEntry = new DeviceEntry();
                        // A DeviceIsInvalid result leaves the entry enabled but without a model
                        // number, so no profile is assigned on this pass; any other error disables
                        // it.
                        iRtn = keyboardEntry.GetDeviceInfo(newDeviceListPar[i].DevicePath);          // 型番　取得
                        if (iRtn == LibParam.AppError.NoError)
                        {
                            newDeviceListPar[i].ModelNumber = keyboardEntry.ModelNumber;
                        }
                        switch (iRtn)
                        {
                            case LibParam.AppError.NoError:
                            case LibParam.AppError.DeviceIsInvalid:
                                break;
                            default:    // 使えないデバイスはdisable
                                newDeviceListPar[i].isEnable = false;
                                break;
                        }
                    }
                    if (newDeviceListPar[i].Profile == null &&
                        newDeviceListPar[i].ModelNumber != null && newDeviceListPar[i].ModelNumber != "")
                    {   // プロファイル　取得
                        string profilePath;
                        // R3 family models load their profile file directly; a failed load leaves
                        // Profile null.
                        if (Get_R3ProfilePath(newDeviceListPar[i].ModelNumber, out profilePath))
                        {
                            KeyboardProfile keyboardProfile = null;
                            if (LibUtil.LoadProfile<KeyboardProfile>(profilePath, out keyboardProfile, null) == LibParam.AppError.NoError)
                            {
                                keyboardProfile.ProfilePath = profilePath;
                                newDeviceListPar[i].Profile = keyboardProfile;
                            }
                        }
                        else
                        {
                            // Otherwise the first profile whose model number is a case-insensitive
                            // prefix of the device's model number is used.
                            for (int j = 0; j < TargetProfileList.Count(); j++)
                            {
                                if (newDeviceListPar[i].ModelNumber.ToUpper().IndexOf(TargetProfileList[j].ModelNumber.ToUpper()) == 0)
                                {
                                    newDeviceListPar[i].Profile = TargetProfileList[j];
                                    break;
                                }
                            }
                        }
                    }
                }
            });

            // デバイスリストの並び替え
            newDeviceListPar.Sort(compare);

            // Sorting happens in place, so this assignment hands back the same list through the
            // ref parameter.
            newDeviceList = newDeviceListPar;
        }

        /// <summary>
        /// 接続中キーボード設定
        /// </summary>
        /// <param name="iCnnectedDevice"></param>
        public void setCnnectedDevice(ref IDeviceEntry iCnnectedDevice)
        {
            CnnectedDevice = iCnnectedDevice;
        }

        /// <summary>
        /// ポーリング開始
        /// </summary>
        public void StartPolling()
        {
            // isPolling is tested outside the lock, so two concurrent first calls could both
            // create a timer; callers are expected to start polling from one thread.
            if (!isPolling)
            {
                lock (isPollingLock)
                {
                    isPolling = true;
                    lastPollingTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    // A new DispatcherTimer is bound to the calling thread's dispatcher, so ticks
                    // run on that thread.
                    this.mPollingTimer = new System.Windows.Threading.DispatcherTimer();
                    this.mPollingTimer.Interval = TimeSpan.FromMilliseconds(100);//周期を決めている
                    this.mPollingTimer.Tick += new EventHandler(PollingTimerFunction);//処理する内容
                    this.mPollingTimer.Start();
                }
            }

        }
        /// <summary>
        /// ポーリング終了
        /// </summary>
        public void EndPolling()
        {
            if (isPolling)
            {
                lock (isPollingLock)
                {
                    isPolling = false;
                    // Stopping the timer plus clearing isPolling also stops
                    // callDeviceListChangedFild loops and any invocation they have already queued.
                    mPollingTimer.Stop();
                }
            }
        }
        public bool isPollingEnable()
        {
            bool rtn;
            lock (isPollingLock)
            {
                rtn = isPolling;
            }
            return rtn;
        }
        /// <summary>
        /// ポーリングの定期処理
        /// </summary>
        private void PollingTimerFunction(object sender, EventArgs e)
        {
            // While a connected device is enabled only its status is checked, and the 3-second
            // list refresh is held back because lastPollingTime keeps moving.
            lock (isPollingLock)
            {
                if (CnnectedDevice.IsEnable())
                {   // 接続中のキーボードが有効
                    // Any status other than OK starts the delayed retries that ask subscribers to
                    // re-detect devices.
                    if (CnnectedDevice.HidGetDeviceStatus() != LibParam.HidDeviceStatusResult.OK)
                    {
                        Log.WriteLine(">>>>>>>> Usb Handle Disconnected");
                        Log.NextLine();
                        callDeviceListChangedFild();
                    }
                    lastPollingTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    return;
                }
                // リスト更新
                if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - lastPollingTime >= 3000)
                {   // 3秒間隔
                    this.DeviceListChanged?.Invoke(false);
                    lastPollingTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                }
            }
        }

        /// <summary>
        /// WinMessageフックの設定
        /// </summary>
        /// <param name="theApp"></param>
        /// <param name="window"></param>
        public void InitUsbHandler(Application theApp, Window window)
        {
            // App must be set before any device-change message or connected-device failure is
            // handled, because both paths dispatch through it.
            App = theApp;
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);

            if (source != null)
            {
                IntPtr windowHandle = source.Handle;

                source.AddHook(new HwndSourceHook(HwndHandler));

                // USBメッセージを受け取るためのを登録
                UsbNotification.RegisterUsbDeviceNotification(windowHandle);
            }
        }

        /// <summary>
        /// Winメッセージフック(USBのON/OFF)
        /// </summary>
        /// <param name="hwnd"></param>
        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // Arrival starts the delayed retry sequence; removal raises one refresh through the
            // dispatcher with autoDetect true; DBT_DEVNODES_CHANGED and other codes are ignored.
            if (msg == Win32Api.WM_DEVICECHANGE)
            {   //Usb メッセージ
                switch ((int)wparam)
                {
                    case 0x0007:    // DBT_DEVNODES_CHANGED
                        break;
                    case Win32Api.DBT_DEVICEARRIVAL:
                        Log.WriteLine(">>>>>>>> USB Device Arrival");
                        Log.NextLine();
                        callDeviceListChangedFild();
                        break;
                    case Win32Api.DBT_DEVICEREMOVECOMPLETE:
                        Log.WriteLine(">>>>>>>> Usb Remove Ccomplete");
                        Log.NextLine();
                        App.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.DeviceListChanged?.Invoke(true);
                        }));
                        break;
                    default:
                        break;
                }
            }
            // Leaving handled false lets the window process the message normally as well.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// 装置リストが変化する通知を発行
        /// </summary>
        private void callDeviceListChangedFild()
        {
            Interlocked.Exchange(ref findLoop, 0);
            Task.Run(new Action(() =>
            {
                // The loop ends early once polling stops or no handler is subscribed.
                while (isPolling && findLoop < 5 && this.DeviceListChanged != null)
                {
                    Thread.Sleep(findLoop == 0 ? 200 : 2000 + 1000 * findLoop);
                    App.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Rechecked on the UI thread because polling may have ended while the call
                        // was queued.
                        if (isPolling)
                        {
                            this.DeviceListChanged?.Invoke(true);
                        }
                    }));
                    Interlocked.Increment(ref findLoop);
                }
            }));
        }
    }
}
