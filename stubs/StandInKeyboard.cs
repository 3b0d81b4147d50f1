// Stand-in keyboard (stub). It replaces the USB keyboard, which can't be had here.
// ObrarixDevice hands it the frames meant for the HID handle when the device path holds the
// dummy-device marker "dumy_dev_" (ObrarixDevice.DUMMY_DEVICE_MARKER), and only then. It answers
// every frame the device layer sends (the old commands of ObrarixKeyboard, the common commands
// of ObrarixDevice, the R3 memory and firmware commands of ObrarixKeyboardApiR3) from the state
// a keyboard keeps: R3 ROM/RAM blocks with working, saved and factory copies, the old
// protocol's per-key and LED settings, and a queue of pending input reports per open handle
// (reports sent while no handle is open wait for the next one).
// One keyboard exists per device path, shared by every handle opened on it. It reports the model
// number that follows the marker in the path (dumy_dev_X1PC21 is an X1PC21) when those six
// characters are one of the R3 family (R3, R4, X1, C1, T1 and four letters or digits), otherwise
// R3HA21. Mouse commands are not known to it and get a protocol error.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SelviRen
{
    public class StandInKeyboard
    {
        #region 機器一覧
        static readonly Dictionary<string, StandInKeyboard> keyboards = new Dictionary<string, StandInKeyboard>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The keyboard at this device path, made with factory contents on first use.
        /// </summary>
        public static StandInKeyboard Get(string path)
        {
            lock (keyboards)
            {
                StandInKeyboard keyboard;
                if (!keyboards.TryGetValue(path, out keyboard))
                {
                    keyboard = new StandInKeyboard(ModelNumberOf(path));
                    keyboards[path] = keyboard;
                }
                return keyboard;
            }
        }

        /// <summary>
        /// The six characters after the marker when they are an R3-family model number, otherwise
        /// R3HA21.
        /// </summary>
        static string ModelNumberOf(string path)
        {
            int start = path.IndexOf(ObrarixDevice.DUMMY_DEVICE_MARKER, StringComparison.OrdinalIgnoreCase) + ObrarixDevice.DUMMY_DEVICE_MARKER.Length;
            string model = path.Substring(start, Math.Min(6, path.Length - start));
            return Regex.IsMatch(model, "^(R3|R4|X1|C1|T1)[A-Z0-9]{4}$") ? model : "R3HA21";
        }

        /// <summary>
        /// Opens a handle on the keyboard at this device path.
        /// </summary>
        public static Connection Open(string path)
        {
            StandInKeyboard keyboard = Get(path);
            Connection connection = new Connection(keyboard);
            lock (keyboard.sync)
            {
                keyboard.connections.Add(connection);
                // Reports sent while no handle was open wait for the first one opened.
                while (keyboard.unsent.Count > 0)
                {
                    connection.pending.Enqueue(keyboard.unsent.Dequeue());
                }
            }
            return connection;
        }

        /// <summary>
        /// One open handle: the input reports waiting to be read on it.
        /// </summary>
        public class Connection
        {
            readonly StandInKeyboard keyboard;
            internal readonly Queue<byte[]> pending = new Queue<byte[]>();

            internal Connection(StandInKeyboard keyboard)
            {
                this.keyboard = keyboard;
            }

            public void Write(byte[] frame)
            {
                lock (keyboard.sync)
                {
                    keyboard.Process(this, frame);
                }
            }

            /// <summary>
            /// Takes the oldest pending input report; false when none waits.
            /// </summary>
            public bool Read(byte[] report)
            {
                lock (keyboard.sync)
                {
                    if (pending.Count == 0)
                    {
                        return false;
                    }
                    byte[] next = pending.Dequeue();
                    Array.Copy(next, report, Math.Min(next.Length, report.Length));
                    return true;
                }
            }

            public void Close()
            {
                lock (keyboard.sync)
                {
                    keyboard.connections.Remove(this);
                }
            }
        }
        #endregion

        #region 状態
        const int KEY_COUNT = 128;
        const int PATTERN_COUNT = 3;
        const int INDICATOR_COUNT = 4;
        const int BLOCK = ObrarixKeyboardApiR3.R3API_BLOCK_LENGTH;

        // ObrarixKeyboard's command table (ObrarixKeyboard.cs, CMDC_*) and its LED bit.
        const byte CMDC_SETONPOSALL = 0x20;
        const byte CMDC_SETONPOS = 0x21;
        const byte CMDC_GETONPOS = 0x22;
        const byte CMDC_GETONPOSALL = 0x23;
        const byte CMDC_SETLEDUSER = 0x40;
        const byte CMDC_GETLEDUSER = 0x41;
        const byte CMDC_SETBRIGHT = 0x42;
        const byte CMDC_GETBRIGHT = 0x43;
        const byte CMDC_SETINDICATOR = 0x44;
        const byte CMDC_GETINDICATOR = 0x45;
        const byte CMDC_STOPSPEFFECT = 0x60;
        const byte CMDC_RAINBOWWAVE = 0x61;
        const byte CMDC_KEYDOWN = 0x62;
        const byte CMDC_KEYDOWNWHITE = 0x63;
        const byte CMDC_SHOOTINGSTAR = 0x64;
        const byte CMDC_GETSHOOTINGSTARINFO = 0x65;
        const byte CMDC_DEMOMODE = 0x66;
        const byte CMDC_EFFCT_RANDOMMODE = 0x67;
        const byte CMDC_EFFCT_COLORBAR = 0x68;
        const byte CMDC_STOPLEDLIGHT = 0x69;
        const byte CMDC_SETKEYLOCK = 0x80;
        const byte CMDC_GETKEYLOCK = 0x81;
        const byte CMDC_SETKEYLOCKENA = 0x82;
        const byte CMDC_GETKEYLOCKENA = 0x83;
        const byte CMDC_SETCODECHG = 0x84;
        const byte CMDC_GETCODECHG = 0x85;
        const byte SRF_LED_NOT_INDICATE = 0x20;

        // Chunk sizes: per-key tables are written 59/59/10 and read 58/58/12; user LEDs are
        // written 19 colours a chunk and read 19/19/19/19/19/19/14.
        const int KEYS_PER_WRITE_CHUNK = 59;
        const int KEYS_PER_READ_CHUNK = 58;
        const int COLORS_PER_CHUNK = 19;

        readonly object sync = new object();
        readonly List<Connection> connections = new List<Connection>();
        readonly Queue<byte[]> unsent = new Queue<byte[]>();

        public readonly string ModelNumber;
        public string FirmwareVersion = "1.10";
        public string FirmwareVersionCompare = "0110";

        /// <summary>
        /// One memory surface: what the commands read and write (Working), what the last
        /// CMD_RegistSetting kept (Saved), and the factory contents (Factory).
        /// </summary>
        public class Memory
        {
            public readonly byte[] Working;
            public readonly byte[] Saved;
            public readonly byte[] Factory;

            public Memory(int blocks)
            {
                Working = new byte[blocks * BLOCK];
                Saved = new byte[blocks * BLOCK];
                Factory = new byte[blocks * BLOCK];
            }

            public int BlockCount
            {
                get { return Working.Length / BLOCK; }
            }

            /// <summary>
            /// Makes the factory contents the working and saved ones.
            /// </summary>
            public void Reset()
            {
                Array.Copy(Factory, Working, Factory.Length);
                Array.Copy(Factory, Saved, Factory.Length);
            }

            public void Save()
            {
                Array.Copy(Working, Saved, Working.Length);
            }

            public void Discard()
            {
                Array.Copy(Saved, Working, Saved.Length);
            }

            /// <summary>
            /// Working bytes index..index+count-1 of a block take their factory values.
            /// </summary>
            public void Reload(int block, int index, int count)
            {
                Array.Copy(Factory, block * BLOCK + index, Working, block * BLOCK + index, count);
            }
        }

        public readonly Memory ROM = new Memory(ObrarixKeyboardApiR3.R3API_ROM_BLOCK_COUNT);
        public readonly Memory RAM = new Memory(ObrarixKeyboardApiR3.R3API_RAM_BLOCK_COUNT);

        // 旧プロトコルの状態 (ObrarixKeyboard の値のまま)
        public byte OnPosAll;
        public byte[] OnPos = new byte[KEY_COUNT];
        public byte[][] UserLed = new byte[PATTERN_COUNT][];
        public byte[][] IndicatorLed = new byte[PATTERN_COUNT][];
        public byte Brightness;
        public byte ShootingStarInterval;
        public byte KeyLockEnable;
        public byte[] KeyLock = new byte[KEY_COUNT];
        public byte KeyCodeChange;
        // The effect or LED command last started (0 when stopped) and its payload.
        public byte Effect;
        public byte[] EffectParam = new byte[0];
        // Whether the last LED or per-key write asked to show its result on the LEDs.
        public bool LedReflect = true;

        // アプリ開始通知を受けている
        public bool Started;
        // A firmware image is being written and has not been committed.
        public bool FirmwareUpdating;
        public byte[] Firmware = new byte[0];
        readonly List<byte> firmwareBuffer = new List<byte>();
        int firmwareNextBlock;

        StandInKeyboard(string modelNumber)
        {
            ModelNumber = modelNumber;
            // ROM: block 0 model code and its option byte (bit 0x10: APC mode; low nibble:
            // keytop colour) and colour byte (low five bits: case colour; bit 0x80 clear: not a
            // find-only firmware), 1 hardware number, 2 serial number, 40 device name, 41-44 slot
            // names unset (0xFF), key effects and actions off, 191 boot options (byte 7: polling
            // rate 1000 Hz, which GX1P models read).
            byte[] rom = ROM.Factory;
            PutAscii(rom, 0 * BLOCK, ModelNumber);
            rom[0 * BLOCK + 6] = 0x10;
            rom[0 * BLOCK + 7] = 0x00;
            PutAscii(rom, 1 * BLOCK, "HW0001");
            PutAscii(rom, 2 * BLOCK, "SN0000000001");
            PutAscii(rom, 40 * BLOCK, ModelNumber);
            for (int i = 41 * BLOCK; i < 45 * BLOCK; i++)
            {
                rom[i] = 0xFF;
            }
            for (int key = 0; key < KEY_COUNT; key++)
            {
                rom[98 * BLOCK + key * 4] = (byte)R3_KeyButtonEffect.Off0;
                rom[114 * BLOCK + key] = (byte)R3_KeyButtonEffect.Off0;
            }
            rom[191 * BLOCK + 7] = 0x01;

            // RAM: 0-127 key status (status, lock, raw, minimum, maximum, eight thresholds, words
            // high byte first), 128-143 press counters, 157 supported functions, 158 pairing,
            // 159 battery, 160 last connected slot.
            byte[] ram = RAM.Factory;
            for (int key = 0; key < KEY_COUNT; key++)
            {
                PutWord(ram, key * BLOCK + 6, 0x0FFF);
                for (int i = 0; i < 8; i++)
                {
                    PutWord(ram, key * BLOCK + 8 + i * 2, (i + 1) * 0x01C0);
                }
            }
            ram[157 * BLOCK] = KeyboardEntryR3.R3_FUNC_SUPPORT_ECO_MODE_CUSTMIZE
                | KeyboardEntryR3.R3_FUNC_SUPPORT_SHORTCUT_KEY
                | KeyboardEntryR3.R3_FUNC_SUPPORT_APC_USER_CUSTOM;
            ram[158 * BLOCK] = 0x01;
            ram[159 * BLOCK] = 80;
            ram[160 * BLOCK] = 0x00;

            FactoryReset();
        }

        /// <summary>
        /// Every setting takes its factory value (CMD_FactorySetting).
        /// </summary>
        void FactoryReset()
        {
            ROM.Reset();
            RAM.Reset();
            OnPosAll = 0;
            Array.Clear(OnPos, 0, OnPos.Length);
            for (int i = 0; i < PATTERN_COUNT; i++)
            {
                UserLed[i] = new byte[KEY_COUNT * 3];
                IndicatorLed[i] = new byte[INDICATOR_COUNT * 3];
            }
            Brightness = 0;
            ShootingStarInterval = (byte)LibParam.LedInterval.Level5;
            KeyLockEnable = 0;
            Array.Clear(KeyLock, 0, KeyLock.Length);
            KeyCodeChange = 0;
            Effect = 0;
            EffectParam = new byte[0];
        }

        static void PutAscii(byte[] memory, int offset, string text)
        {
            Encoding.ASCII.GetBytes(text, 0, text.Length, memory, offset);
        }

        static void PutWord(byte[] memory, int offset, int value)
        {
            memory[offset] = (byte)(value >> 8);
            memory[offset + 1] = (byte)value;
        }
        #endregion

        #region キーボード側の出来事
        /// <summary>
        /// An input report the keyboard sends on its own. Every open handle receives it; with no
        /// handle open it waits for the next one.
        /// </summary>
        public void QueueInputReport(byte[] report)
        {
            lock (sync)
            {
                if (connections.Count == 0)
                {
                    unsent.Enqueue((byte[])report.Clone());
                }
                foreach (Connection connection in connections)
                {
                    connection.pending.Enqueue((byte[])report.Clone());
                }
            }
        }
        #endregion

        #region フレーム処理
        /// <summary>
        /// Answers one request. A frame without the request signature is not a request and gets
        /// no answer.
        /// </summary>
        void Process(Connection connection, byte[] frame)
        {
            if (frame.Length < ObrarixDevice.SSZ_TOTAL ||
                frame[ObrarixDevice.SDO_SIG_L] != ObrarixDevice.SIG_SEND ||
                frame[ObrarixDevice.SDO_SIG_H] != ObrarixDevice.SIG_SEND)
            {
                return;
            }
            byte command = frame[ObrarixDevice.SDO_CMD];
            byte flags = frame[ObrarixDevice.SDO_FLG];
            int length = frame[ObrarixDevice.SDO_LEN];
            if (length > ObrarixDevice.SSZ_TOTAL - ObrarixDevice.SDO_DAT_1)
            {
                Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                return;
            }
            byte[] p = new byte[length];
            Array.Copy(frame, ObrarixDevice.SDO_DAT_1, p, 0, length);
            int chunk = flags & ObrarixDevice.SRF_CHUNK_MASK;

            switch (command)
            {
                // 共通
                case ObrarixDevice.CMDC_STARTEND:
                    if (length == 1 && p[0] == (byte)ObrarixDevice.eAppStEd.App_Start)
                    {
                        Started = true;
                        Reply(connection, command, ObrarixDevice.RES_OK,
                            new byte[] { FirmwareUpdating ? ObrarixDevice.STS_FIRMWARE_ABORTED : ObrarixDevice.STS_NORMAL });
                    }
                    else if (length == 1 && p[0] == (byte)ObrarixDevice.eAppStEd.App_End)
                    {
                        Started = false;
                        Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { ObrarixDevice.STS_NORMAL });
                    }
                    else
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                    }
                    break;
                case ObrarixDevice.CMDC_GETDEVICEINFO:
                    {
                        byte[] info = new byte[ObrarixDevice.DEVINFO_LENGTH];
                        PutAscii(info, ObrarixDevice.DEVINFO_MODEL, ModelNumber);
                        PutAscii(info, ObrarixDevice.DEVINFO_FIRMWARE, FirmwareVersion);
                        PutAscii(info, ObrarixDevice.DEVINFO_FIRMWARE_CMP, FirmwareVersionCompare);
                        Reply(connection, command, ObrarixDevice.RES_OK, info);
                    }
                    break;
                case ObrarixDevice.CMDC_FACTORYSETTING:
                    FactoryReset();
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;
                case ObrarixDevice.CMDC_REGISTSETTING:
                    ROM.Save();
                    RAM.Save();
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;

                // R3
                case ObrarixKeyboardApiR3.CMDC_R3_READ_ROM:
                case ObrarixKeyboardApiR3.CMDC_R3_READ_RAM:
                    {
                        Memory memory = (command == ObrarixKeyboardApiR3.CMDC_R3_READ_ROM) ? ROM : RAM;
                        if (length != 2 || p[0] >= memory.BlockCount || p[1] > BLOCK)
                        {
                            Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                            break;
                        }
                        byte[] data = new byte[p[1]];
                        Array.Copy(memory.Working, p[0] * BLOCK, data, 0, data.Length);
                        Reply(connection, command, ObrarixDevice.RES_OK, data);
                    }
                    break;
                case ObrarixKeyboardApiR3.CMDC_R3_WRITE_ROM:
                case ObrarixKeyboardApiR3.CMDC_R3_WRITE_RAM:
                    {
                        Memory memory = (command == ObrarixKeyboardApiR3.CMDC_R3_WRITE_ROM) ? ROM : RAM;
                        if (length != 1 + BLOCK || p[0] >= memory.BlockCount)
                        {
                            Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                            break;
                        }
                        Array.Copy(p, 1, memory.Working, p[0] * BLOCK, BLOCK);
                        Reply(connection, command, ObrarixDevice.RES_OK, null);
                    }
                    break;
                case ObrarixKeyboardApiR3.CMDC_R3_GENERAL_REQUEST:
                    Reply(connection, command, (length == 1) ? GeneralRequest(p[0]) : ObrarixDevice.RES_PARAMETER, null);
                    break;
                case ObrarixKeyboardApiR3.CMDC_R3_WRITE_FIRMWARE:
                    {
                        int block = (length >= 2) ? (p[0] << 8) + p[1] : -1;
                        if (block == 0)
                        {
                            firmwareBuffer.Clear();
                            firmwareNextBlock = 0;
                            FirmwareUpdating = true;
                        }
                        if (!FirmwareUpdating || block != firmwareNextBlock)
                        {
                            Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                            break;
                        }
                        for (int i = 2; i < length; i++)
                        {
                            firmwareBuffer.Add(p[i]);
                        }
                        firmwareNextBlock++;
                        Reply(connection, command, ObrarixDevice.RES_OK, null);
                    }
                    break;
                case ObrarixKeyboardApiR3.CMDC_R3_COMMIT_FIRMWARE:
                    {
                        int size = (length == 4) ? (p[0] << 24) + (p[1] << 16) + (p[2] << 8) + p[3] : -1;
                        if (!FirmwareUpdating || size <= 0 || size != firmwareBuffer.Count)
                        {
                            Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                            break;
                        }
                        Firmware = firmwareBuffer.ToArray();
                        FirmwareUpdating = false;
                        Reply(connection, command, ObrarixDevice.RES_OK, null);
                    }
                    break;

                // 旧プロトコル: キーのオン位置
                case CMDC_SETONPOSALL:
                    if (length != 1 || p[0] > 2)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    OnPosAll = p[0];
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;
                case CMDC_GETONPOSALL:
                    Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { OnPosAll });
                    break;
                case CMDC_SETONPOS:
                    Reply(connection, command, SetKeyChunk(OnPos, chunk, p, 2, flags), null);
                    break;
                case CMDC_GETONPOS:
                    ReplyChunks(connection, command, OnPos, new int[] { KEYS_PER_READ_CHUNK, KEYS_PER_READ_CHUNK, 12 });
                    break;

                // キーロック
                case CMDC_SETKEYLOCK:
                    Reply(connection, command, SetKeyChunk(KeyLock, chunk, p, 1, flags), null);
                    break;
                case CMDC_GETKEYLOCK:
                    ReplyChunks(connection, command, KeyLock, new int[] { KEYS_PER_READ_CHUNK, KEYS_PER_READ_CHUNK, 12 });
                    break;
                case CMDC_SETKEYLOCKENA:
                    Reply(connection, command, SetFlag(ref KeyLockEnable, p), null);
                    break;
                case CMDC_GETKEYLOCKENA:
                    Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { KeyLockEnable });
                    break;
                case CMDC_SETCODECHG:
                    Reply(connection, command, SetFlag(ref KeyCodeChange, p), null);
                    break;
                case CMDC_GETCODECHG:
                    Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { KeyCodeChange });
                    break;

                // LED
                case CMDC_SETLEDUSER:
                    {
                        int offset = (chunk - 1) * COLORS_PER_CHUNK * 3;
                        if (length < 1 || p[0] < 1 || p[0] > PATTERN_COUNT || chunk < 1 ||
                            (length - 1) % 3 != 0 || offset + (length - 1) > KEY_COUNT * 3)
                        {
                            Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                            break;
                        }
                        Array.Copy(p, 1, UserLed[p[0] - 1], offset, length - 1);
                        LedReflect = (flags & SRF_LED_NOT_INDICATE) == 0;
                        Reply(connection, command, ObrarixDevice.RES_OK, null);
                    }
                    break;
                case CMDC_GETLEDUSER:
                    if (length != 1 || p[0] < 1 || p[0] > PATTERN_COUNT)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    ReplyChunks(connection, command, UserLed[p[0] - 1], new int[] { 57, 57, 57, 57, 57, 57, 42 });
                    break;
                case CMDC_SETINDICATOR:
                    if (length != 1 + INDICATOR_COUNT * 3 || p[0] < 1 || p[0] > PATTERN_COUNT)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    Array.Copy(p, 1, IndicatorLed[p[0] - 1], 0, INDICATOR_COUNT * 3);
                    LedReflect = (flags & SRF_LED_NOT_INDICATE) == 0;
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;
                case CMDC_GETINDICATOR:
                    if (length != 1 || p[0] < 1 || p[0] > PATTERN_COUNT)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    Reply(connection, command, ObrarixDevice.RES_OK, IndicatorLed[p[0] - 1]);
                    break;
                case CMDC_SETBRIGHT:
                    if (length != 1 || p[0] > 3)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    Brightness = p[0];
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;
                case CMDC_GETBRIGHT:
                    Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { Brightness });
                    break;

                // 演出
                case CMDC_KEYDOWN:
                case CMDC_KEYDOWNWHITE:
                    if (length != 4 || p[0] > 3)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    StartEffect(connection, command, p);
                    break;
                case CMDC_SHOOTINGSTAR:
                    if (length != 5 || p[0] > 3 || p[1] > 9)
                    {
                        Reply(connection, command, ObrarixDevice.RES_PARAMETER, null);
                        break;
                    }
                    ShootingStarInterval = p[1];
                    StartEffect(connection, command, p);
                    break;
                case CMDC_GETSHOOTINGSTARINFO:
                    Reply(connection, command, ObrarixDevice.RES_OK, new byte[] { ShootingStarInterval });
                    break;
                case CMDC_RAINBOWWAVE:
                case CMDC_DEMOMODE:
                case CMDC_EFFCT_RANDOMMODE:
                case CMDC_EFFCT_COLORBAR:
                case CMDC_STOPLEDLIGHT:
                    StartEffect(connection, command, p);
                    break;
                case CMDC_STOPSPEFFECT:
                    Effect = 0;
                    EffectParam = new byte[0];
                    Reply(connection, command, ObrarixDevice.RES_OK, null);
                    break;

                default:
                    Reply(connection, command, ObrarixDevice.RES_PROTOCOL, null);
                    break;
            }
        }

        /// <summary>
        /// CMD_GeneralRequest: 2 discards the unsaved settings, 7 clears the press counters (at
        /// once, like a key press), and each REQUEST_RELOAD_* gives its group its factory values
        /// in the working copy.
        /// </summary>
        byte GeneralRequest(int request)
        {
            switch (request)
            {
                case ObrarixKeyboardApiR3.REQUEST_DISCARD_SETTINGS:
                    ROM.Discard();
                    RAM.Discard();
                    break;
                case ObrarixKeyboardApiR3.REQUEST_CLEAR_KEY_COUNT:
                    RAM.Reload(128, 0, 16 * BLOCK);
                    Array.Copy(RAM.Working, 128 * BLOCK, RAM.Saved, 128 * BLOCK, 16 * BLOCK);
                    break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_STRINGS: ReloadBlocks(40, 44); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_MODE:
                    // A keyboard that reports shortcut keys resets every APC page with the mode.
                    if ((RAM.Working[157 * BLOCK] & KeyboardEntryR3.R3_FUNC_SUPPORT_SHORTCUT_KEY) != 0)
                    {
                        ReloadBlocks(46, 47);
                        ReloadBlocks(56, 63);
                        ReloadBlocks(136, 145);
                    }
                    ReloadBlocks(48, 48);
                    break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_1: ReloadBlocks(56, 59); ReloadBlocks(46, 46); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_2: ReloadBlocks(60, 63); ReloadBlocks(47, 47); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_3: ReloadBlocks(138, 141); ReloadBlocks(136, 136); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_4: ReloadBlocks(142, 145); ReloadBlocks(137, 137); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_1: ReloadBlocks(64, 79); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_2: ReloadBlocks(80, 95); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_3: ReloadBlocks(146, 161); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_4: ReloadBlocks(162, 177); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_SURFACE: ReloadBlocks(49, 49); break;
                case ObrarixKeyboardApiR3.REQUEST_LOAD_LED_SETTINGS: ReloadBlocks(50, 51); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_ECO_MODE: ReloadBlocks(52, 52); ReloadBlocks(54, 54); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SPACER_SETTING: ReloadBlocks(53, 53); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SHORTCUR: ReloadBlocks(45, 45); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_MACRO_ENABLE: ROM.Reload(7, 0, 1); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_MACRO_EDITOR: ReloadBlocks(8, 39); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_ILLUMI_BASE: ReloadBlocks(96, 96); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_ILLUMI_LIGHT: ReloadBlocks(97, 97); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_EFFECT: ReloadBlocks(98, 113); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_ACTION: ReloadBlocks(114, 117); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_EDITOR_EFFECT: ReloadBlocks(118, 129); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_EDITOR_ACTION: ReloadBlocks(130, 135); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_SELECT: ROM.Reload(7, 2, 1); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_1: ReloadScene(0); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_2: ReloadScene(1); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_3: ReloadScene(2); break;
                case ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_4: ReloadScene(3); break;
                default:
                    return ObrarixDevice.RES_ITEM;
            }
            return ObrarixDevice.RES_OK;
        }

        void ReloadBlocks(int first, int last)
        {
            ROM.Reload(first, 0, (last - first + 1) * BLOCK);
        }

        /// <summary>
        /// A scene's bytes: its APC mode (block 48), keymap surface (block 49) and light setting
        /// (block 97, byte 12 + scene).
        /// </summary>
        void ReloadScene(int scene)
        {
            ROM.Reload(48, scene, 1);
            ROM.Reload(49, scene, 1);
            ROM.Reload(97, 12 + scene, 1);
        }

        /// <summary>
        /// One chunk of a per-key table write: chunk n (1-3) holds keys (n - 1) * 59 onward, each
        /// byte at most max.
        /// </summary>
        byte SetKeyChunk(byte[] table, int chunk, byte[] p, int max, byte flags)
        {
            int offset = (chunk - 1) * KEYS_PER_WRITE_CHUNK;
            if (chunk < 1 || offset + p.Length > table.Length)
            {
                return ObrarixDevice.RES_PARAMETER;
            }
            foreach (byte value in p)
            {
                if (value > max)
                {
                    return ObrarixDevice.RES_PARAMETER;
                }
            }
            Array.Copy(p, 0, table, offset, p.Length);
            LedReflect = (flags & SRF_LED_NOT_INDICATE) == 0;
            return ObrarixDevice.RES_OK;
        }

        static byte SetFlag(ref byte flag, byte[] p)
        {
            if (p.Length != 1 || p[0] > 1)
            {
                return ObrarixDevice.RES_PARAMETER;
            }
            flag = p[0];
            return ObrarixDevice.RES_OK;
        }

        void StartEffect(Connection connection, byte command, byte[] p)
        {
            Effect = command;
            EffectParam = p;
            Reply(connection, command, ObrarixDevice.RES_OK, null);
        }

        /// <summary>
        /// Queues one reply report on the handle that sent the request.
        /// </summary>
        static void Reply(Connection connection, byte command, byte result, byte[] data, byte flags = ObrarixDevice.SRF_NOT_CONTINUE, int offset = 0, int count = -1)
        {
            if (count < 0)
            {
                count = (data == null) ? 0 : data.Length;
            }
            byte[] report = new byte[ObrarixDevice.RSZ_TOTAL];
            report[ObrarixDevice.RDO_HEAD] = 0;
            report[ObrarixDevice.RDO_SIG_L] = ObrarixDevice.SIG_RECV;
            report[ObrarixDevice.RDO_SIG_H] = ObrarixDevice.SIG_RECV;
            report[ObrarixDevice.RDO_CMD] = command;
            report[ObrarixDevice.RDO_FLG] = flags;
            report[ObrarixDevice.RDO_RES] = result;
            report[ObrarixDevice.RDO_LEN] = (byte)count;
            if (count > 0)
            {
                Array.Copy(data, offset, report, ObrarixDevice.RDO_DAT, count);
            }
            connection.pending.Enqueue(report);
        }

        /// <summary>
        /// Queues a chunked reply: chunk i carries sizes[i] bytes of data, flagged first, middle
        /// or last with its number (1-based).
        /// </summary>
        static void ReplyChunks(Connection connection, byte command, byte[] data, int[] sizes)
        {
            int offset = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                byte flags = (i == 0) ? ObrarixDevice.SRF_CONTINUE_1ST :
                    (i == sizes.Length - 1) ? ObrarixDevice.SRF_CONTINUE_END : ObrarixDevice.SRF_CONTINUE_PRG;
                Reply(connection, command, ObrarixDevice.RES_OK, data, (byte)(flags + i + 1), offset, sizes[i]);
                offset += sizes[i];
            }
        }
        #endregion
    }
}
