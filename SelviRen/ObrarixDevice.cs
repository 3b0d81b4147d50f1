/*
 * Talks to one device over a HID handle opened as an overlapped file, or through
 * StandInKeyboard.Connection when the path holds DUMMY_DEVICE_MARKER. Every command uses the same
 * fixed 65-byte frame. A CMD_ method builds the frame with CreateRequest, and ObraRixIoControl
 * takes ioLock, writes the request once, reads one reply per expected chunk and checks each reply
 * with CheckReply before the method parses the payload. ioLock is a reentrant Monitor, so code
 * that already holds it can still call HidClose, HidWrite and HidRead. The CMD_ methods here
 * return BadDevice unless HidOpen has succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace SelviRen
{
    /// <summary>
    /// HID transport and the framing every device command uses.
    /// A request is one output report: [0] report id, [1][2] signature, [3] command, [4] flags,
    /// [5] payload length, [6..64] payload (59 bytes). The device answers each request with one
    /// input report, or with one report per chunk for chunked replies: [0] report id,
    /// [1][2] signature, [3] command, [4] flags, [5] result code, [6] payload length,
    /// [7..64] payload (58 bytes).
    /// A device path holding DUMMY_DEVICE_MARKER is served by the stand-in keyboard
    /// (stubs/StandInKeyboard.cs) instead of a HID handle.
    /// </summary>
    public class ObrarixDevice
    {
        #region "フレーム定義"
        // 送信フレーム
        public const int SDO_HEAD = 0;
        public const int SDO_SIG_L = 1;
        public const int SDO_SIG_H = 2;
        public const int SDO_CMD = 3;
        public const int SDO_FLG = 4;
        public const int SDO_LEN = 5;
        /// <summary>
        /// SDO_DAT_1..5 are payload offsets 6 to 10; longer payloads are copied in at these offsets
        /// by the callers.
        /// </summary>
        public const int SDO_DAT_1 = 6;
        public const int SDO_DAT_2 = 7;
        public const int SDO_DAT_3 = 8;
        public const int SDO_DAT_4 = 9;
        public const int SDO_DAT_5 = 10;
        /// <summary>
        /// 65 is one report-id byte plus 64 data bytes. HidWrite always sends exactly this many
        /// bytes, whatever the SDO_LEN byte says.
        /// </summary>
        public const int SSZ_TOTAL = 65;
        public const byte SSZ_ZERO = 0;

        // 受信フレーム
        public const int RDO_HEAD = 0;
        public const int RDO_SIG_L = 1;
        public const int RDO_SIG_H = 2;
        public const int RDO_CMD = 3;
        public const int RDO_FLG = 4;
        public const int RDO_RES = 5;
        public const int RDO_LEN = 6;
        /// <summary>
        /// A reply payload starts one byte later than a request payload because [5] holds the
        /// result code.
        /// </summary>
        public const int RDO_DAT = 7;
        public const int RSZ_TOTAL = 65;

        /// <summary>
        /// Requests carry 0x5A in both signature bytes, and CheckReply accepts a reply only when
        /// both of its signature bytes are 0xA5.
        /// </summary>
        public const byte SIG_SEND = 0x5A;
        public const byte SIG_RECV = 0xA5;

        // Continuation flags take bits 6-7. The chunk number (1 to 7) goes in bits 0-2, and
        // ObrarixKeyboard puts its LED bit at 0x20.
        public const byte SRF_NOT_CONTINUE = 0x00;
        public const byte SRF_CONTINUE_1ST = 0x40;
        public const byte SRF_CONTINUE_PRG = 0x80;
        public const byte SRF_CONTINUE_END = 0xC0;
        public const byte SRF_CHUNK_MASK = 0x07;

        // 応答結果 (ObrarixKeyboard.CMD_GetUserLedSetting のレスポンス処理)
        public const byte RES_OK = 0;
        public const byte RES_HARDWARE = 1;
        public const byte RES_PROTOCOL = 2;
        public const byte RES_ITEM = 3;
        public const byte RES_PARAMETER = 4;
        public const byte RES_KEYBOARD_INFO = 5;

        // 共通コマンド
        public const byte CMDC_STARTEND = 0x01;
        public const byte CMDC_GETDEVICEINFO = 0x02;
        public const byte CMDC_FACTORYSETTING = 0x03;
        public const byte CMDC_REGISTSETTING = 0x04;

        // The start reply carries one status byte; this value says the last firmware update did
        // not finish.
        public const byte STS_NORMAL = 0x00;
        public const byte STS_FIRMWARE_ABORTED = 0x01;

        // デバイス情報応答: model number, firmware version and comparison version, ASCII padded
        // with 0x00.
        public const int DEVINFO_MODEL = 0;
        public const int DEVINFO_MODEL_LENGTH = 16;
        public const int DEVINFO_FIRMWARE = 16;
        public const int DEVINFO_FIRMWARE_LENGTH = 8;
        public const int DEVINFO_FIRMWARE_CMP = 24;
        public const int DEVINFO_FIRMWARE_CMP_LENGTH = 8;
        public const int DEVINFO_LENGTH = 32;

        /// <summary>
        /// アプリ開始/終了通知 (CMD_StartEnd の [6])
        /// </summary>
        public enum eAppStEd
        {
            App_Start = 1,
            App_End = 2,
        }
        #endregion

        #region "HID"
        /// <summary>
        /// The marker is matched anywhere in the path and ignores case.
        /// </summary>
        public const string DUMMY_DEVICE_MARKER = "dumy_dev_";

        /// <summary>
        /// These are the Win32 CreateFile values for read/write access, shared read/write,
        /// open-existing and overlapped I/O; FILE_FLAG_OVERLAPPED lets the FileStream below run
        /// asynchronously.
        /// </summary>
        const uint GENERIC_READ_WRITE = 0xC0000000;
        const uint FILE_SHARE_READ_WRITE = 0x00000003;
        const uint OPEN_EXISTING = 0x00000003;
        const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        // 応答待ち時間(ms)
        public const int HID_REPLY_TIMEOUT = 1000;
        // HidRead が未着の入力レポートを待つ時間(ms)
        public const int HID_DRAIN_TIMEOUT = 50;
        // HidWait がコマンド間に空ける時間(ms)
        public const int HID_WAIT_TIME = 10;

        protected string _hidPath;

        SafeFileHandle hidHandle;
        FileStream hidStream;
        // A read that timed out stays pending; the next HidRead takes its report.
        Task<int> pendingRead;
        /// <summary>
        /// The pending read fills this buffer, which is copied into the caller's buffer only when
        /// the read completes. A report that arrives late therefore goes to whichever HidRead call
        /// collects it.
        /// </summary>
        byte[] pendingReport;
        StandInKeyboard.Connection standIn;
        // Held for each request and its reply: worker threads share the device.
        readonly object ioLock = new object();

        /// <summary>
        /// Set to true while ObraRixIoControl holds ioLock for a request and its replies, and set
        /// back to false after the read loop.
        /// </summary>
        public bool isBusy { get; set; }

        public bool isStatusEnable { get; set; }

        /// <summary>
        /// HIDオープン
        /// </summary>
        public LibParam.AppError HidOpen(string path)
        {
            lock (ioLock)
            {
                // Opening first closes any current stream or connection, so the new path replaces
                // the old one.
                HidClose();
                // The path is stored before the open is tried, so it is kept even when the open
                // fails.
                _hidPath = path;

                if (path != null && path.IndexOf(DUMMY_DEVICE_MARKER, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    standIn = StandInKeyboard.Open(path);
                    return LibParam.AppError.NoError;
                }

                hidHandle = Win32Api.CreateFile(path, GENERIC_READ_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                // A failed CreateFile leaves hidHandle null, so HidGetDeviceStatus then reports
                // Disconnected.
                if (hidHandle == null || hidHandle.IsInvalid)
                {
                    hidHandle = null;
                    return LibParam.AppError.DeviceOpen;
                }
                // A buffer size of 1 turns off FileStream buffering, so each call moves one
                // report. isAsync must match FILE_FLAG_OVERLAPPED.
                hidStream = new FileStream(hidHandle, FileAccess.ReadWrite, 1, true);
                return LibParam.AppError.NoError;
            }
        }

        /// <summary>
        /// HIDクローズ
        /// </summary>
        public void HidClose()
        {
            lock (ioLock)
            {
                // Each part is null-checked, so calling this with nothing open only clears the
                // fields.
                if (standIn != null)
                {
                    standIn.Close();
                    standIn = null;
                }
                if (hidStream != null)
                {
                    // Disposing the stream closes the handle and ends a pending read.
                    hidStream.Dispose();
                    hidStream = null;
                }
                hidHandle = null;
                // The pending read is dropped so that the next HidRead after a reopen starts a new
                // read on the new stream instead of waiting on the old one.
                pendingRead = null;
            }
        }

        public bool HidIsOpened()
        {
            // The device counts as open only when a connection or a stream exists; a handle on its
            // own is not enough.
            return (standIn != null) || (hidStream != null);
        }

        /// <summary>
        /// コマンド間の待ち
        /// </summary>
        public void HidWait()
        {
            Thread.Sleep(HID_WAIT_TIME);
        }

        public LibParam.HidDeviceStatusResult HidGetDeviceStatus()
        {
            lock (ioLock)
            {
                if (standIn != null)
                {
                    return LibParam.HidDeviceStatusResult.OK;
                }
                if (hidHandle != null)
                {
                    Win32Api.HIDD_ATTRIBUTES attr = new Win32Api.HIDD_ATTRIBUTES();
                    // HidD_GetAttributes needs Size set to the structure size before the call.
                    attr.Size = Marshal.SizeOf(attr);
                    // The attribute query succeeds only while the device still answers, which
                    // makes it a cheap check for whether the device is present.
                    if (Win32Api.HidD_GetAttributes(hidHandle, ref attr))
                    {
                        return LibParam.HidDeviceStatusResult.OK;
                    }
                }
                return LibParam.HidDeviceStatusResult.Disconnected;
            }
        }

        /// <summary>
        /// 出力レポート送信
        /// </summary>
        LibParam.AppError HidWrite(byte[] sdata)
        {
            lock (ioLock)
            {
                if (standIn != null)
                {
                    // Writes to the StandInKeyboard connection always return NoError.
                    standIn.Write(sdata);
                    return LibParam.AppError.NoError;
                }
                if (hidStream == null)
                {
                    return LibParam.AppError.BadDevice;
                }
                try
                {
                    // Always writes SSZ_TOTAL bytes, so sdata must be at least 65 bytes long. If
                    // the wait times out, the write task keeps running. A faulted task throws an
                    // AggregateException from Wait, and the catch below handles it.
                    if (!hidStream.WriteAsync(sdata, 0, SSZ_TOTAL).Wait(HID_REPLY_TIMEOUT))
                    {
                        return LibParam.AppError.DeviceWriteTimeout;
                    }
                }
                catch (Exception)
                {
                    return LibParam.AppError.DevceWrite;
                }
                return LibParam.AppError.NoError;
            }
        }

        /// <summary>
        /// 入力レポート受信。Fails with DeviceReadTimeout when no report arrives within timeout.
        /// </summary>
        public LibParam.AppError HidRead(byte[] rdata, int timeout = HID_DRAIN_TIMEOUT)
        {
            lock (ioLock)
            {
                if (standIn != null)
                {
                    return standIn.Read(rdata) ? LibParam.AppError.NoError : LibParam.AppError.DeviceReadTimeout;
                }
                if (hidStream == null)
                {
                    return LibParam.AppError.BadDevice;
                }
                try
                {
                    // At most one read is outstanding at a time. After a timeout the same task is
                    // awaited again, so a drain loop that gave up after 50 ms does not leave a
                    // second read competing for the next reply.
                    if (pendingRead == null)
                    {
                        pendingReport = new byte[RSZ_TOTAL];
                        pendingRead = hidStream.ReadAsync(pendingReport, 0, RSZ_TOTAL);
                    }
                    // On a timeout pendingRead is kept, so the report it later receives is
                    // returned by the next call.
                    if (!pendingRead.Wait(timeout))
                    {
                        return LibParam.AppError.DeviceReadTimeout;
                    }
                    int count = pendingRead.Result;
                    pendingRead = null;
                    // A completed read that returns zero bytes counts as a read failure.
                    if (count <= 0)
                    {
                        return LibParam.AppError.DevceRead;
                    }
                    // Copies no more than rdata.Length bytes, so a shorter caller buffer gets a
                    // truncated report.
                    Array.Copy(pendingReport, rdata, Math.Min(count, rdata.Length));
                }
                catch (Exception)
                {
                    // Clearing the task after a fault makes the next call start a fresh read
                    // instead of rethrowing the same fault.
                    pendingRead = null;
                    return LibParam.AppError.DevceRead;
                }
                return LibParam.AppError.NoError;
            }
        }
        #endregion

        #region "フレーム送受信"
        /// <summary>
        /// 要求送信、結果のみの応答
        /// </summary>
        public LibParam.AppError ObraRixIoControl(string name, byte[] sdata)
        {
            byte[][] rdata;
            // The single expected size of 0 means any reply whose length byte is nonzero fails
            // CheckReply.
            return ObraRixIoControl(name, sdata, out rdata, new int[] { 0 });
        }

        /// <summary>
        /// 要求送信、rsize バイトまでのデータを持つ応答ひとつ
        /// </summary>
        public LibParam.AppError ObraRixIoControl(string name, byte[] sdata, out byte[] rdata, int rsize)
        {
            byte[][] rdatas;
            LibParam.AppError ret = ObraRixIoControl(name, sdata, out rdatas, new int[] { rsize });
            // rdatas[0] is allocated before any I/O, so rdata is never null, even on failure.
            rdata = rdatas[0];
            return ret;
        }

        /// <summary>
        /// 要求送信、分割応答 (rsize[i] バイトまでの応答 i)。
        /// Every chunk buffer is allocated before sending, so rdata can be indexed after a failure.
        /// </summary>
        public LibParam.AppError ObraRixIoControl(string name, byte[] sdata, out byte[][] rdata, int[] rsize)
        {
            LibParam.AppError ret;

            rdata = new byte[rsize.Length][];
            for (int i = 0; i < rsize.Length; i++)
            {
                rdata[i] = new byte[RSZ_TOTAL];
            }

            lock (ioLock)
            {
                isBusy = true;
                ret = HidWrite(sdata);
                // Reads one report per rsize entry and stops at the first error. For example,
                // rsize {58, 58, 10} expects three reports, and each is checked against its own
                // limit.
                for (int i = 0; i < rsize.Length && ret == LibParam.AppError.NoError; i++)
                {
                    ret = HidRead(rdata[i], HID_REPLY_TIMEOUT);
                    if (ret == LibParam.AppError.NoError)
                    {
                        ret = CheckReply(sdata, rdata[i], rsize[i]);
                    }
                }
                isBusy = false;
            }

            if (ret != LibParam.AppError.NoError)
            {
                // Only failures are logged, after ioLock is released, using the name the caller
                // supplied.
                Log.WriteLine(name + " : " + ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 応答の確認: signature and command must match the request, the result code is mapped to
        /// AppError, and the payload may not exceed the length asked for.
        /// </summary>
        LibParam.AppError CheckReply(byte[] sdata, byte[] rdata, int rsize)
        {
            // The reply must echo the request's command byte. The report id and the flags byte are
            // not checked.
            if (rdata[RDO_SIG_L] != SIG_RECV || rdata[RDO_SIG_H] != SIG_RECV || rdata[RDO_CMD] != sdata[SDO_CMD])
            {
                return LibParam.AppError.DevceRead;
            }
            switch (rdata[RDO_RES])
            {
                case RES_OK:
                    break;
                case RES_ITEM:
                case RES_PARAMETER:
                    return LibParam.AppError.RecvBadParamStore;
                default:
                    return LibParam.AppError.RecvErrorStore;
            }
            // A payload longer than the limit is rejected, but a shorter one passes; ReadBlock
            // adds its own check for an exact length.
            if (rdata[RDO_LEN] > rsize)
            {
                return LibParam.AppError.RecvBadLengthStore;
            }
            return LibParam.AppError.NoError;
        }

        /// <summary>
        /// 共通パケットの作成
        /// </summary>
        protected byte[] CreateRequest(byte command, byte length)
        {
            // The new array is zero-filled, so payload bytes the caller does not set go out as 0.
            // length is the payload size the caller declares.
            Byte[] sdata = new Byte[SSZ_TOTAL];
            sdata[SDO_HEAD] = 0;
            sdata[SDO_SIG_L] = SIG_SEND;
            sdata[SDO_SIG_H] = SIG_SEND;
            sdata[SDO_CMD] = command;
            sdata[SDO_FLG] = SRF_NOT_CONTINUE;
            sdata[SDO_LEN] = length;
            return sdata;
        }
        #endregion

        #region "共通コマンド"
        /// <summary>
        /// アプリ開始/終了通知。The start reply reports an unfinished firmware update as
        /// AbortFirmwareUpdate.
        /// </summary>
        public LibParam.AppError CMD_StartEnd(eAppStEd mode)
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_STARTEND, 0x01);
            sdata[SDO_DAT_1] = (Byte)mode;

            Byte[] rdata;
            LibParam.AppError ret = ObraRixIoControl("CMD_StartEnd", sdata, out rdata, 1);
            // Only STS_FIRMWARE_ABORTED in the first payload byte turns into an error; any other
            // status value passes as NoError.
            if (ret == LibParam.AppError.NoError && rdata[RDO_DAT] == STS_FIRMWARE_ABORTED)
            {
                ret = LibParam.AppError.AbortFirmwareUpdate;
            }
            return ret;
        }

        /// <summary>
        /// デバイス情報の取得
        /// </summary>
        public LibParam.AppError CMD_GetDeviceInfo(out string ModelNumber, out string FirmwareVersion, out string FirmwareVersionCmp)
        {
            // The outputs start as empty strings, so callers get "" for all three whenever the
            // call fails.
            ModelNumber = "";
            FirmwareVersion = "";
            FirmwareVersionCmp = "";
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            Byte[] sdata = CreateRequest(CMDC_GETDEVICEINFO, SSZ_ZERO);

            Byte[] rdata;
            LibParam.AppError ret = ObraRixIoControl("CMD_GetDeviceInfo", sdata, out rdata, DEVINFO_LENGTH);
            if (ret == LibParam.AppError.NoError)
            {
                ModelNumber = InfoString(rdata, DEVINFO_MODEL, DEVINFO_MODEL_LENGTH);
                FirmwareVersion = InfoString(rdata, DEVINFO_FIRMWARE, DEVINFO_FIRMWARE_LENGTH);
                FirmwareVersionCmp = InfoString(rdata, DEVINFO_FIRMWARE_CMP, DEVINFO_FIRMWARE_CMP_LENGTH);
            }
            return ret;
        }

        static string InfoString(byte[] rdata, int offset, int length)
        {
            // Decodes the bytes as ASCII, then trims trailing NULs and then surrounding
            // whitespace; for example, "ABC \0\0" becomes "ABC".
            return Encoding.ASCII.GetString(rdata, RDO_DAT + offset, length).TrimEnd('\0').Trim();
        }

        /// <summary>
        /// デバイス情報の取得 (オープンからクローズまで)
        /// </summary>
        public LibParam.AppError RdGetDeviceInfo(string path, out string ModelNumber, out string FirmwareVersion, out string FirmwareVersionCmp)
        {
            ModelNumber = "";
            FirmwareVersion = "";
            FirmwareVersionCmp = "";
            // Closes any open session without sending App_End, and closes again at the end, so the
            // device is left closed even if it was open before this call.
            HidClose();

            LibParam.AppError ret = HidOpen(path);
            if (LibParam.AppError.NoError == ret)
            {
                // タイムラグのある応答データを除去する
                Byte[] rdata = new Byte[RSZ_TOTAL];
                // Discards reports already queued until a 50 ms read times out or fails, so the
                // info reply is not confused with an older report.
                while (HidRead(rdata) == LibParam.AppError.NoError)
                {
                }

                ret = CMD_GetDeviceInfo(out ModelNumber, out FirmwareVersion, out FirmwareVersionCmp);
            }
            HidClose();

            return ret;
        }

        /// <summary>
        /// 工場出荷時設定に戻す
        /// </summary>
        public virtual LibParam.AppError CMD_FactorySetting()
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            // No payload is sent, and the reply must carry only a result code.
            return ObraRixIoControl("CMD_FactorySetting", CreateRequest(CMDC_FACTORYSETTING, SSZ_ZERO));
        }

        /// <summary>
        /// 設定値をデバイスへレジストする
        /// </summary>
        public virtual LibParam.AppError CMD_RegistSetting()
        {
            if (!HidIsOpened())
            {
                return LibParam.AppError.BadDevice;
            }
            // Sends no payload, and the reply must hold only the result code.
            return ObraRixIoControl("CMD_RegistSetting", CreateRequest(CMDC_REGISTSETTING, SSZ_ZERO));
        }
        #endregion
    }
}
