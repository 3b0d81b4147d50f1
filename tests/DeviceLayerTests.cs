/*
 * Runs the device layer end to end against StandInKeyboard. Each test opens a fresh path through
 * RkOpen or HidOpen, sends commands through the CMD_ methods or ObraRixIoControl, and checks both
 * the returned LibParam.AppError and the values read back. StandInKeyboard.Get returns the same
 * keyboard for the same path. A test that keeps its path can therefore queue input reports on that
 * keyboard or inspect its Started and Firmware state. Tests that open a device close it before
 * returning.
 */
using System;
using System.Linq;
using SelviRen;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The device layer driven through the stand-in keyboard (stubs/StandInKeyboard.cs): a device
	/// path holding "dumy_dev_" opens the stand-in. Each test uses its own path, so each gets a
	/// keyboard with factory contents.
	/// </summary>
	public class DeviceLayerTests
	{
		static string NewPath()
		{
			// The "N" format gives 32 hex digits without hyphens, so each call yields a path no
			// other test uses.
			return @"\\?\hid#dumy_dev_" + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void RkOpenDrainsStaleReportsAndSendsStart()
		{
			string path = NewPath();
			StandInKeyboard keyboard = StandInKeyboard.Get(path);
			var device = new ObrarixKeyboard();

			// Two reports sent while no handle is open wait for the next handle; RkOpen must not
			// take them as the answer to the start notice.
			keyboard.QueueInputReport(new byte[ObrarixDevice.RSZ_TOTAL]);
			keyboard.QueueInputReport(new byte[ObrarixDevice.RSZ_TOTAL]);
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(path));
			// Started shows the start notice reached the keyboard. The timed-out HidRead below
			// shows that both queued reports were consumed during RkOpen and none is left waiting.
			Assert.True(keyboard.Started);
			Assert.True(device.HidIsOpened());
			Assert.Equal(LibParam.AppError.DeviceReadTimeout, device.HidRead(new byte[ObrarixDevice.RSZ_TOTAL]));

			Assert.Equal(LibParam.AppError.NoError, device.RkClose());
			// Started falling back to false shows RkClose reaches the keyboard, not only the
			// handle.
			Assert.False(keyboard.Started);
			Assert.False(device.HidIsOpened());
		}

		[Fact]
		public void WithoutTheDrainAStaleReportIsTakenAsTheReply()
		{
			string path = NewPath();
			StandInKeyboard.Get(path).QueueInputReport(new byte[ObrarixDevice.RSZ_TOTAL]);
			var device = new ObrarixKeyboard();
			// HidOpen opens the handle without draining reports and without sending the start
			// notice. CMD_StartEnd then takes the queued report as its reply, and since that
			// report is no valid answer it returns DevceRead.
			Assert.Equal(LibParam.AppError.NoError, device.HidOpen(path));
			Assert.Equal(LibParam.AppError.DevceRead, device.CMD_StartEnd(ObrarixDevice.eAppStEd.App_Start));
			device.HidClose();
		}

		[Fact]
		public void ApcLevelsRoundTrip()
		{
			var device = new ObrarixKeyboard();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(NewPath()));

			// Sets every key to one level, then reads back the single value that covers all keys.
			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetOnPos_AllKey(LibParam.ApcLevel.Low));
			LibParam.ApcLevel all;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetOnPos_AllKey(out all));
			Assert.Equal(LibParam.ApcLevel.Low, all);

			var levels = new LibParam.ApcLevel[128];
			for (int i = 0; i < levels.Length; i++)
			{
				// Cycles High, Middle, Low by i % 3, so neighbouring entries differ and a shifted
				// entry fails the comparison; index 4, for example, is Middle.
				levels[i] = (i % 3 == 0) ? LibParam.ApcLevel.High : (i % 3 == 1) ? LibParam.ApcLevel.Middle : LibParam.ApcLevel.Low;
			}
			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetOnPos_Indi(levels, true));
			LibParam.ApcLevel[] read;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetOnPos(out read));
			// Assert.Equal on arrays compares element by element, so length and order must both
			// match.
			Assert.Equal(levels, read);
			device.RkClose();
		}

		[Fact]
		public void KeyLocksAndFlagsRoundTrip()
		{
			var device = new ObrarixKeyboard();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(NewPath()));

			// Locks every fifth index (0, 5, 10 and so on) and leaves the rest unlocked.
			var locks = Enumerable.Range(0, 128).Select(i => (i % 5 == 0) ? LibParam.KeytopLock.Lock : LibParam.KeytopLock.Unlock).ToArray();
			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetKeyLock(locks, false));
			LibParam.KeytopLock[] read;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetKeyLock(out read));
			Assert.Equal(locks, read);

			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetKeyLockEnable(LibParam.KeyLockFunction.Enable));
			LibParam.KeyLockFunction lockEnable;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetKeyLockEnable(out lockEnable));
			Assert.Equal(LibParam.KeyLockFunction.Enable, lockEnable);

			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetKeyCodeChange(LibParam.KeyCodeChange.Enable));
			LibParam.KeyCodeChange codeChange;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetKeyCodeChange(out codeChange));
			Assert.Equal(LibParam.KeyCodeChange.Enable, codeChange);
			device.RkClose();
		}

		[Fact]
		public void BrightnessRoundTripAndErrorReply()
		{
			var device = new ObrarixKeyboard();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(NewPath()));

			Assert.Equal(LibParam.AppError.NoError, device.CMD_SetBright(2));
			int bright;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetBright(out bright));
			Assert.Equal(2, bright);

			// The keyboard answers an out-of-range value with result 4 (parameter).
			Assert.Equal(LibParam.AppError.RecvBadParamStore, device.CMD_SetBright(9));
			// Reading back after the rejected write shows that the rejection left the stored 2
			// unchanged.
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GetBright(out bright));
			Assert.Equal(2, bright);
			device.RkClose();
		}

		/// <summary>
		/// Builds a raw send frame with only the signature, command and length set; every other
		/// byte stays zero. Callers may alter bytes before handing the frame to ObraRixIoControl.
		/// </summary>
		static byte[] Request(byte command, byte length)
		{
			byte[] sdata = new byte[ObrarixDevice.SSZ_TOTAL];
			sdata[ObrarixDevice.SDO_SIG_L] = ObrarixDevice.SIG_SEND;
			sdata[ObrarixDevice.SDO_SIG_H] = ObrarixDevice.SIG_SEND;
			sdata[ObrarixDevice.SDO_CMD] = command;
			sdata[ObrarixDevice.SDO_LEN] = length;
			return sdata;
		}

		[Fact]
		public void UnknownCommandAndMissingReply()
		{
			var device = new ObrarixDevice();
			Assert.Equal(LibParam.AppError.NoError, device.HidOpen(NewPath()));

			// An unknown command gets result 2 (protocol type).
			byte[] sdata = Request(0x7F, 0);
			Assert.Equal(LibParam.AppError.RecvErrorStore, device.ObraRixIoControl("test", sdata));

			// A frame without the signature is no request: no reply comes, and the wait times out.
			sdata[ObrarixDevice.SDO_SIG_L] = 0;
			Assert.Equal(LibParam.AppError.DeviceReadTimeout, device.ObraRixIoControl("test", sdata));

			device.HidClose();
			// With the handle closed, a command returns BadDevice instead of a read or write
			// error.
			Assert.Equal(LibParam.AppError.BadDevice, device.CMD_FactorySetting());
		}

		[Fact]
		public void DeviceInfoWithoutStart()
		{
			var entry = new DeviceEntry();
			// GetDeviceInfo works from the path alone, with no prior RkOpen, and returns the
			// keyboard's factory model number and firmware version.
			Assert.Equal(LibParam.AppError.NoError, entry.GetDeviceInfo(NewPath()));
			Assert.Equal("R3HA21", entry.ModelNumber);
			Assert.Equal("1.10", entry.FirmwareVersion);
		}

		/// <summary>
		/// With no keyboard connected the device's path is null: the path checks that the start
		/// makes through LibUtil.ContainsI (KeyboardEnumurator.isBleConnect, the dummy-device
		/// marker) answer no instead of throwing; a path is matched whatever its case.
		/// </summary>
		[Fact]
		public void PathChecksOnANullPath()
		{
			Assert.False(LibUtil.ContainsI(null, ObrarixDevice.DUMMY_DEVICE_MARKER));
			// ToUpper turns the whole path, marker included, into capitals, so this passes only if
			// ContainsI ignores case.
			Assert.True(LibUtil.ContainsI(NewPath().ToUpper(), ObrarixDevice.DUMMY_DEVICE_MARKER));
		}

		[Fact]
		public void R3BlocksRoundTripAndRegist()
		{
			var device = new ObrarixKeyboardApiR3();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(NewPath()));

			// Bytes 1 to 32 are all nonzero and distinct, so an unwritten block or a reordered
			// read fails the comparison.
			byte[] data = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
			byte[] block;
			Assert.Equal(LibParam.AppError.NoError, device.CMD_WriteROM(64, data));
			Assert.Equal(LibParam.AppError.NoError, device.CMD_ReadROM(64, out block));
			Assert.Equal(data, block);
			// RAM block 10 gets the same data as ROM block 64, and each is read back separately,
			// so the two stores must not clobber each other.
			Assert.Equal(LibParam.AppError.NoError, device.CMD_WriteRAM(10, data));
			Assert.Equal(LibParam.AppError.NoError, device.CMD_ReadRAM(10, out block));
			Assert.Equal(data, block);

			// The battery block is read with R3Api_batteryInfoMemoryLength bytes, not 32.
			Assert.Equal(LibParam.AppError.NoError, device.CMD_ReadRAM(ObrarixKeyboardApiR3.R3API_RAM_BLOCK_BATTERY, out block));
			Assert.Equal(device.R3Api_batteryInfoMemoryLength, block.Length);

			// Registered values survive a discard; later writes don't.
			Assert.Equal(LibParam.AppError.NoError, device.CMD_RegistSetting());
			// This write comes after registering and its result is ignored; the discard below must
			// restore the registered contents.
			device.CMD_WriteROM(64, new byte[32]);
			Assert.Equal(LibParam.AppError.NoError, device.CMD_GeneralRequest(ObrarixKeyboardApiR3.REQUEST_DISCARD_SETTINGS));
			device.CMD_ReadROM(64, out block);
			Assert.Equal(data, block);
			device.RkClose();
		}

		[Fact]
		public void RequestsFromSeveralThreadsKeepTheirReplies()
		{
			var device = new ObrarixKeyboardApiR3();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(NewPath()));
			for (int block = 0; block < 4; block++)
			{
				// Fills blocks 100 to 103 with the constant bytes 1 to 4, so a block's content
				// names it; block 102, for example, holds only 3s.
				device.CMD_WriteROM(100 + block, Enumerable.Repeat((byte)(block + 1), 32).ToArray());
			}
			// Iteration i reads block 100 + i % 4. For example, i = 7 reads block 103 and expects
			// all 4s, so a reply handed to the wrong thread shows up as wrong bytes.
			System.Threading.Tasks.Parallel.For(0, 2000, i =>
			{
				byte[] read;
				Assert.Equal(LibParam.AppError.NoError, device.CMD_ReadROM(100 + i % 4, out read));
				Assert.All(read, b => Assert.Equal(i % 4 + 1, b));
			});
			device.RkClose();
		}

		[Fact]
		public void FirmwareWriteAndAbortedUpdate()
		{
			string path = NewPath();
			StandInKeyboard keyboard = StandInKeyboard.Get(path);
			var device = new ObrarixKeyboardApiR3();
			Assert.Equal(LibParam.AppError.NoError, device.RkOpen(path));

			// Each byte is i * 7 truncated to a byte, so i = 40 gives 280, stored as 24.
			byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
			Assert.Equal(LibParam.AppError.NoError, device.CMD_WriteFirmware(image));
			Assert.Equal(image, keyboard.Firmware);

			// An update left unfinished is reported by the next start.
			byte[] sdata = Request(ObrarixKeyboardApiR3.CMDC_R3_WRITE_FIRMWARE, 3);
			Assert.Equal(LibParam.AppError.NoError, device.ObraRixIoControl("test", sdata));
			device.RkClose();
			// Reopening the same path reaches the same keyboard, which still holds the unfinished
			// update.
			Assert.Equal(LibParam.AppError.AbortFirmwareUpdate, device.RkOpen(path));
			device.RkClose();
		}
	}
}
