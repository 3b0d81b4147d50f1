/*
 * Adds keyboard commands on top of ObrarixDevice's framing: opening and closing with the start/end
 * notification, 32-byte block reads and writes of ROM and RAM, general requests, and firmware
 * download. RkOpen must succeed before the CMD_ methods are called, and each of them returns
 * BadDevice otherwise. Reads go through ReadBlock, which asks for an exact length and rejects
 * replies of any other length. Writes go through WriteBlock, which always sends a full 32-byte
 * slot.
 */
using System;

namespace SelviRen
{
    /// <summary>
    /// R3 キーボードのコマンド (KeyboardEntryR3 の基底)。
    /// ROM (192 blocks) and RAM (161 blocks) are read and written by 32-byte block. Writes go to
    /// the keyboard's working copy; CMD_RegistSetting saves it, CMD_GeneralRequest(2) discards
    /// it, and the REQUEST_* values reload a group from the factory values.
    /// </summary>
    public class ObrarixKeyboardApiR3 : ObrarixDevice
    {
        public const byte CMDC_R3_READ_ROM = 0xC0;
        public const byte CMDC_R3_READ_RAM = 0xC1;
        public const byte CMDC_R3_WRITE_ROM = 0xC2;
        public const byte CMDC_R3_WRITE_RAM = 0xC3;
        public const byte CMDC_R3_GENERAL_REQUEST = 0xC4;
        public const byte CMDC_R3_WRITE_FIRMWARE = 0xC8;
        public const byte CMDC_R3_COMMIT_FIRMWARE = 0xC9;

        /// <summary>
        /// Block numbers are sent as one byte, so the ROM count (192) and the RAM count (161) both
        /// fit.
        /// </summary>
        public const int R3API_BLOCK_LENGTH = 32;
        public const int R3API_ROM_BLOCK_COUNT = 192;
        public const int R3API_RAM_BLOCK_COUNT = 161;
        // The battery block is read with R3Api_batteryInfoMemoryLength bytes.
        public const int R3API_RAM_BLOCK_BATTERY = 159;
        // Firmware blocks: [6][7] block number (high, low), [8..63] image bytes.
        public const int R3API_FIRMWARE_BLOCK_LENGTH = 56;

        // CMD_GeneralRequest
        public const int REQUEST_DISCARD_SETTINGS = 2;
        public const int REQUEST_CLEAR_KEY_COUNT = 7;
        public const int REQUEST_RELOAD_STRINGS = 0x10;
        public const int REQUEST_RELOAD_APC_MODE = 0x11;
        public const int REQUEST_RELOAD_APC_1 = 0x12;
        public const int REQUEST_RELOAD_APC_2 = 0x13;
        public const int REQUEST_RELOAD_APC_3 = 0x14;
        public const int REQUEST_RELOAD_APC_4 = 0x15;
        public const int REQUEST_RELOAD_KEYMAP_1 = 0x16;
        public const int REQUEST_RELOAD_KEYMAP_2 = 0x17;
        public const int REQUEST_RELOAD_KEYMAP_3 = 0x18;
        public const int REQUEST_RELOAD_KEYMAP_4 = 0x19;
        public const int REQUEST_RELOAD_KEYMAP_SURFACE = 0x1A;
        public const int REQUEST_LOAD_LED_SETTINGS = 0x1B;
        public const int REQUEST_RELOAD_ECO_MODE = 0x1C;
        public const int REQUEST_RELOAD_SPACER_SETTING = 0x1D;
        public const int REQUEST_RELOAD_SHORTCUR = 0x1E;
        public const int REQUEST_RELOAD_MACRO_ENABLE = 0x1F;
        public const int REQUEST_RELOAD_MACRO_EDITOR = 0x20;
        public const int REQUEST_RELOAD_ILLUMI_BASE = 0x21;
        public const int REQUEST_RELOAD_ILLUMI_LIGHT = 0x22;
        public const int REQUEST_RELOAD_EFFECT = 0x23;
        public const int REQUEST_RELOAD_ACTION = 0x24;
        public const int REQUEST_RELOAD_EDITOR_EFFECT = 0x25;
        public const int REQUEST_RELOAD_EDITOR_ACTION = 0x26;
        public const int REQUEST_RELOAD_SCENE_SELECT = 0x27;
        public const int REQUEST_RELOAD_SCENE_1 = 0x28;
        public const int REQUEST_RELOAD_SCENE_2 = 0x29;
        public const int REQUEST_RELOAD_SCENE_3 = 0x2A;
        public const int REQUEST_RELOAD_SCENE_4 = 0x2B;

        /// <summary>
        /// Bytes of battery information in RAM block 159 (KeyboardEntryR3 sets it by series).
        /// </summary>
        public int R3Api_batteryInfoMemoryLength = 1;

        #region "キーボード操作（デバイス操作）"
        /// <summary>
        /// キーボードオープン処理
        /// </summary>
        public LibParam.AppError RkOpen(string path)
        {
            // 初回オープン時の最初の通信エラーを避けるため、先にクローズしておく
            RkClose();

            // The RkClose above sends App_End to any device that was already open before the new
            // path is opened.
            LibParam.AppError ret = base.HidOpen(path);
            if (LibParam.AppError.NoError == ret)
            {
                // タイムラグのある応答データを除去する
                Byte[] rdata = new Byte[RSZ_TOTAL];
                // Discards queued reports until a 50 ms read fails, so the start reply is not
                // mixed up with older input.
                while (HidRead(rdata) == LibParam.AppError.NoError)
                {
                }

                // キーボードオープン通知
                ret = CMD_StartEnd(eAppStEd.App_Start);
            }

            return ret;
        }

        /// <summary>
        /// キーボードクローズ処理
        /// </summary>
        public LibParam.AppError RkClose()
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            // App_End is sent only when something is open. The handle is closed even if the
            // notification fails, and the notification's error is returned.
            if (HidIsOpened())
            {
                // キーボードクローズ通知
                ret = CMD_StartEnd(eAppStEd.App_End);
            }
            base.HidClose();

            return ret;
        }

        /// <summary>
        /// キーボードバージョン情報の取得
        /// </summary>
        public LibParam.AppError RkGetKeyBoardInfo(string path, out string ModelNumber, out string FirmwareVersion, out string FirmwareVersionCmp)
        {
            // Goes through RdGetDeviceInfo, which closes the current session without sending
            // App_End and leaves the device closed.
            return RdGetDeviceInfo(path, out ModelNumber, out FirmwareVersion, out FirmwareVersionCmp);
        }
        #endregion

        #region "コマンド処理"
        /// <summary>
        /// ROM ブロック読み出し (32 バイト)
        /// </summary>
        public LibParam.AppError CMD_ReadROM(int block, out byte[] data)
        {
            return ReadBlock("CMD_ReadROM", CMDC_R3_READ_ROM, block, R3API_BLOCK_LENGTH, out data);
        }

        /// <summary>
        /// RAM ブロック読み出し (32 バイト、電池情報のブロックは R3Api_batteryInfoMemoryLength バイト)
        /// </summary>
        public LibParam.AppError CMD_ReadRAM(int block, out byte[] data)
        {
            // For example, with the default length of 1, block 159 reads 1 byte and block 10 reads
            // 32.
            int length = (block == R3API_RAM_BLOCK_BATTERY) ? R3Api_batteryInfoMemoryLength : R3API_BLOCK_LENGTH;
            return ReadBlock("CMD_ReadRAM", CMDC_R3_READ_RAM, block, length, out data);
        }

        /// <summary>
        /// ROM ブロック書き込み (32 バイト)
        /// </summary>
        public LibParam.AppError CMD_WriteROM(int block, byte[] data)
        {
            // Neither the block index nor the data length is checked here; WriteBlock casts the
            // block number to a byte.
            return WriteBlock("CMD_WriteROM", CMDC_R3_WRITE_ROM, block, data);
        }

        /// <summary>
        /// RAM ブロック書き込み (32 バイト)
        /// </summary>
        public LibParam.AppError CMD_WriteRAM(int block, byte[] data)
        {
            return WriteBlock("CMD_WriteRAM", CMDC_R3_WRITE_RAM, block, data);
        }

        /// <summary>
        /// 汎用要求 (REQUEST_*)
        /// </summary>
        public LibParam.AppError CMD_GeneralRequest(int request)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_R3_GENERAL_REQUEST, 0x01);
            // request is cast to a byte, so only its low 8 bits are sent.
            sdata[SDO_DAT_1] = (Byte)request;
            return ObraRixIoControl("CMD_GeneralRequest", sdata);
        }

        /// <summary>
        /// ファームウェア書き込み: the image in blocks of R3API_FIRMWARE_BLOCK_LENGTH bytes, then
        /// a commit carrying the image length.
        /// </summary>
        public LibParam.AppError CMD_WriteFirmware(byte[] image)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            LibParam.AppError ret = LibParam.AppError.NoError;
            // Splits the image into 56-byte blocks. A 120-byte image sends block 0 (56 bytes,
            // length byte 58), block 1 (56 bytes) and block 2 (8 bytes, length byte 10). An empty
            // image sends no blocks and goes straight to the commit with length 0.
            for (int block = 0; ret == LibParam.AppError.NoError && block * R3API_FIRMWARE_BLOCK_LENGTH < image.Length; block++)
            {
                int count = Math.Min(R3API_FIRMWARE_BLOCK_LENGTH, image.Length - block * R3API_FIRMWARE_BLOCK_LENGTH);
                Byte[] sdata = CreateRequest(CMDC_R3_WRITE_FIRMWARE, (Byte)(2 + count));
                // The block number goes out as 16 bits, high byte first, so numbering wraps after
                // 65535 blocks.
                sdata[SDO_DAT_1] = (Byte)(block >> 8);
                sdata[SDO_DAT_2] = (Byte)block;
                Array.Copy(image, block * R3API_FIRMWARE_BLOCK_LENGTH, sdata, SDO_DAT_3, count);
                ret = ObraRixIoControl("CMD_WriteFirmware", sdata);
            }
            // The commit is sent only if every block succeeded. Its failures are logged under the
            // same name as the block writes.
            if (ret == LibParam.AppError.NoError)
            {
                Byte[] sdata = CreateRequest(CMDC_R3_COMMIT_FIRMWARE, 0x04);
                // The image length goes out big-endian; for example, 120 becomes 00 00 00 78.
                sdata[SDO_DAT_1] = (Byte)(image.Length >> 24);
                sdata[SDO_DAT_2] = (Byte)(image.Length >> 16);
                sdata[SDO_DAT_3] = (Byte)(image.Length >> 8);
                sdata[SDO_DAT_4] = (Byte)image.Length;
                ret = ObraRixIoControl("CMD_WriteFirmware", sdata);
            }
            return ret;
        }

        /// <summary>
        /// ブロック読み出し: request [6] block, [7] length; the reply payload is the bytes read.
        /// </summary>
        LibParam.AppError ReadBlock(string name, byte command, int block, int length, out byte[] data)
        {
            // On failure data stays an empty array rather than null.
            data = new byte[0];
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(command, 0x02);
            sdata[SDO_DAT_1] = (Byte)block;
            sdata[SDO_DAT_2] = (Byte)length;

            Byte[] rdata;
            // Passing length as the limit rejects longer replies, and the check below also rejects
            // shorter ones.
            LibParam.AppError ret = ObraRixIoControl(name, sdata, out rdata, length);
            if (ret == LibParam.AppError.NoError)
            {
                if (rdata[RDO_LEN] != length)
                {
                    return LibParam.AppError.RecvBadLengthStore;
                }
                data = new byte[length];
                Array.Copy(rdata, RDO_DAT, data, 0, length);
            }
            return ret;
        }

        /// <summary>
        /// ブロック書き込み: request [6] block, [7..38] the 32 bytes.
        /// </summary>
        LibParam.AppError WriteBlock(string name, byte command, int block, byte[] data)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            // The length byte is always 33. Data shorter than 32 bytes leaves the rest of the slot
            // zero, and any bytes past 32 are dropped.
            Byte[] sdata = CreateRequest(command, 1 + R3API_BLOCK_LENGTH);
            sdata[SDO_DAT_1] = (Byte)block;
            Array.Copy(data, 0, sdata, SDO_DAT_2, Math.Min(data.Length, R3API_BLOCK_LENGTH));
            return ObraRixIoControl(name, sdata);
        }
        #endregion
    }
}
