/*
 * Describes one keyboard: LoadProfile reads its layout and capability flags from a profile, and
 * the device commands then fill the same fields with the keyboard's live settings. LoadProfile
 * builds KeytopList, shifting every rectangle by Offset, then closes small gaps between
 * neighbouring key frames and computes KeytopFrame as the union of them all. ProfilePath is kept
 * only when loading succeeds, and IsEnable depends on it. Open connects and reads model and
 * firmware strings. LoadDeviceParam then resets per-key state and reads brightness, APC, LED
 * colours, lock and interval settings in a fixed order, stopping at the first failure. Each key's
 * Code indexes the arrays the device returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Controls;
using System.Xml.Serialization;

namespace SelviRen
{
	/// <summary>
	/// Entry class for type of Obrarix keyboard.
	/// </summary>
	public class KeyboardEntry : ObrarixKeyboard, IDeviceEntry
	{
		//########################################################################################
		#region Private Settings

		/// <summary>Profile path of keyboard.</summary>
		private string ProfilePath;

		#endregion

		//########################################################################################
		#region Public Settings

		/// <summary>	model name of this keyboard. </summary>
		public string _ModelName;
		/// <summary>	Pseudo origin of keyboard shape display. </summary>
		public Point Offset;
		/// <summary>	Key top entry for the keyboard. </summary>
		public KeytopEntry[] KeytopList;
		/// <summary>	Keyboard type). </summary>
		public string KeyboardType;
		/// <summary>	Mask pattern when saving or loading profiles (profile extension). </summary>
		public string _ProfileExt;
		/// <summary>	keyboard frame in display. </summary>
		public Rect KeytopFrame;
		/// <summary>	Whether to support APC function. </summary>
		public bool SupportAPC;
		/// <summary>	Whether to support RGB LED function. </summary>
		public bool SupportRGBLED;
		/// <summary>	Whether the product supports Obrarix Gaming Setting. </summary>
		public bool SupportGamingSetting;

		/// <summary>	Whether to support indicator LEDs setting funciton. </summary>
		public bool SupportIndicatorLedSettings;

		/// <summary>	Color of Keyboard Frame. </summary>
		public Color CropFrameColor;
		/// <summary> Pixel Width of Keyboard Frame.</summary>
		public double CropFrameWidth;
		/// <summary>	LED rainbow interval. </summary>
		public int LedRainbowLoopTiming;
		/// <summary>	Timing to enlarge footprint over a key with shooting star</summary>
		public int LedShootingStarLoopTiming;
		/// <summary>	Product number for the keyboard. </summary>
		public string _ModelNumber;
		/// <summary>	firmware version number for the keyboard. </summary>
		public string _FirmwareVersion;
		/// <summary>	Compare firmware version number for the keyboard. </summary>
		public string _FirmwareVersionCompare;

		/// <summary>	Setting for APC function. </summary>
		public LibParam.FunctionItem ApcFunction;
		/// <summary>	level of APC. </summary>
		public LibParam.ApcLevel ApcLevel;
		/// <summary>	Effect setting for RGB LED. </summary>
		public LibParam.FunctionItem LedFunction;
		/// <summary>	Brightness of RGB LED. </summary>
		public LibParam.LedBrightness LedBrightness = LibParam.LedBrightness.Level1;
		/// <summary>	LED interval of shooting star. </summary>
		public LibParam.LedInterval LedShootingStarInterval;
		/// <summary>	Key Lock function is enable or desable. </summary>
		public LibParam.KeyLockFunction KeyLockEnable;
		/// <summary>	Key Code Change is enable or desable. </summary>
		public LibParam.KeyCodeChange DeviceKeyCodeChange;
		/// <summary>	Color selection for each function. </summary>
		public Dictionary<LibParam.FunctionItem, LibParam.ColorSelect> LedSelect;
		/// <summary>	Fixed color when using pressed key lighting function. </summary>
		public Dictionary<LibParam.FunctionItem, Color> LedColor;
		/// <summary>	Keyboard LED color. </summary>
		public Color IndicatorLedColor = Color.FromArgb(0, 0, 0, 0);

		#endregion

		//########################################################################################
		#region Public Functions

		/// <summary>
		/// Check validity.
		/// </summary>
		/// <returns> true=valid, false=invalid.</returns>
		public bool IsEnable()
		{
			// True only after a successful LoadProfile, because LoadProfile stores the path on
			// success and "" on any failure, and the constructor also starts from "".
			return ProfilePath != "";
		}

		/// <summary>
		/// Keyboard Constructor
		/// </summary>
		public KeyboardEntry()
		{
			// Defaults used before any profile is loaded: an empty key list, interval Level5,
			// colour selections for four LED functions and black fixed colours for three of them.
			ProfilePath = "";
			_ProfileExt = "";
			KeytopList = new KeytopEntry[0];
			LedShootingStarInterval = LibParam.LedInterval.Level5;
			LedSelect = new Dictionary<LibParam.FunctionItem, LibParam.ColorSelect>();
			LedSelect[LibParam.FunctionItem.UserSetting] = LibParam.ColorSelect.UserSetting1;
			LedSelect[LibParam.FunctionItem.PressedKeyLighting] = LibParam.ColorSelect.DirectSelect;
			LedSelect[LibParam.FunctionItem.PressedKeyLightingWithBL] = LibParam.ColorSelect.DirectSelect;
			LedSelect[LibParam.FunctionItem.ShootingStar] = LibParam.ColorSelect.DirectSelect;
			LedColor = new Dictionary<LibParam.FunctionItem, Color>();
			LedColor[LibParam.FunctionItem.PressedKeyLighting] = Colors.Black;
			LedColor[LibParam.FunctionItem.PressedKeyLightingWithBL] = Colors.Black;
			LedColor[LibParam.FunctionItem.ShootingStar] = Colors.Black;
		}


		/// <summary>
		///  to Virtual key code.
		/// </summary>
		/// <param name="vkString">The virtual key string.</param>
		/// <returns></returns>
		private Key toVkCode(string vkString)
		{
			// Scans every Key value and compares its name case-insensitively, returning the first
			// match. An unknown or null string gives Key.None, for example "space" matches
			// Key.Space.
			Key entry = Key.None;
			foreach (Key val in Enum.GetValues(typeof(Key)))
			{
				if (string.Compare(val.ToString(), vkString, true) == 0)
				{
					entry = val;
					break;
				}
			}
			return entry;
		}

		/// <summary>
		/// Load keyboard profile.
		/// </summary>
		/// <param name="path">The Profile Path .</param>
		/// <returns>Error code.</returns>
		public LibParam.AppError LoadProfile(string path)
		{
			LibParam.AppError ret = LibParam.AppError.NoError;
			KeyboardProfile prf = null;

			// If the profile file cannot be loaded, parsing is skipped and ProfilePath is cleared
			// at the end with that error returned.
			ret = LibUtil.LoadProfile(path, out prf);
			if (ret == LibParam.AppError.NoError)
			{
				try
				{
					// Goes through the ModelName setter, which ignores null, so a profile without
					// a name keeps the previous model name.
					ModelName = prf.Name;
					KeyboardType = prf.KeyboardType;
					_ProfileExt = prf.ProfileExt;
					// Only the text "Enable", in any letter case, turns a feature on; any other
					// value, including null, leaves it off. Gaming settings are switched on for
					// every profile.
					SupportAPC = (string.Compare(prf.APC, "Enable", true) == 0);
					SupportRGBLED = (string.Compare(prf.RGBLED, "Enable", true) == 0);
					SupportGamingSetting = true;
					SupportIndicatorLedSettings = (string.Compare(prf.IndicatorLedSettings, "Enable", true) == 0);

					// CropFrameStyle is "colour,width". A missing part or a bad number throws
					// here, and the catch below turns that into BadParam.
					String[] tmpCropFrameStyle = prf.CropFrameStyle.Split(',');
					CropFrameColor = LibUtil.StrToColorArgb(tmpCropFrameStyle[0]);
					CropFrameWidth = double.Parse(tmpCropFrameStyle[1]);
					LedRainbowLoopTiming = int.Parse(prf.LedRainbowLoopTiming);
					LedShootingStarLoopTiming = int.Parse(prf.LedShootingStarLoopTiming);

					// Offset is "x,y" and is added to every key, key-frame and LED rectangle
					// parsed below.
					String[] tmpOffset = prf.Offset.Split(',');
					double tmpPoint_x = Double.Parse(tmpOffset[0]);
					double tmpPoint_y = Double.Parse(tmpOffset[1]);
					Offset = new Point(tmpPoint_x, tmpPoint_y);

					KeytopList = new KeytopEntry[prf.KeytopList.Count()];
					for (int i = 0; i < prf.KeytopList.Count(); i++)
					{
						// Codes must be 0 to 0x7F, or exactly 0xFF; for example 0x80 throws and
						// fails the whole profile. Codes of 0xFF are later skipped wherever device
						// arrays are indexed, since those checks require Code < 128.
						if (
							((prf.KeytopList[i].Code < 0) || (prf.KeytopList[i].Code > 0x7F))
							&& (prf.KeytopList[i].Code != 0xFF))
						{
							throw new InvalidOperationException("Bad Param.");
						}

						// Only a Type whose text equals the LedIndicator name makes an indicator;
						// every other value makes the key a Button.
						LibParam.KeytopEntryType type = (
							LibParam.KeytopEntryType.LedIndicator.ToString().Equals(prf.KeytopList[i].Type.ToString()) ?
								LibParam.KeytopEntryType.LedIndicator :
								LibParam.KeytopEntryType.Button
							);

						// The text holds groups of four numbers x,y,w,h. Integer division drops a
						// trailing partial group, so ten values give two rectangles.
						String[] tmpFrames = prf.KeytopList[i].Keytop.Split(',');
						Rect[] frame = new Rect[tmpFrames.Count() / 4];
						for (int j = 0; j < frame.Count(); j++)
						{
							double x = double.Parse(tmpFrames[j * 4]);
							double y = double.Parse(tmpFrames[j * 4 + 1]);
							double w = double.Parse(tmpFrames[j * 4 + 2]);
							double h = double.Parse(tmpFrames[j * 4 + 3]);
							frame[j] = new Rect(x, y, w, h);
							// Rect is a struct, and Offset on the array element changes the stored
							// rectangle itself rather than a copy.
							frame[j].Offset(Offset.X, Offset.Y);
						}
						String[] tmpKeyFrames = prf.KeytopList[i].KeyFrame.Split(',');
						Rect[] keyFrame = new Rect[tmpKeyFrames.Count() / 4];
						for (int j = 0; j < keyFrame.Count(); j++)
						{
							double x = double.Parse(tmpKeyFrames[j * 4]);
							double y = double.Parse(tmpKeyFrames[j * 4 + 1]);
							double w = double.Parse(tmpKeyFrames[j * 4 + 2]);
							double h = double.Parse(tmpKeyFrames[j * 4 + 3]);
							keyFrame[j] = new Rect(x, y, w, h);
							keyFrame[j].Offset(Offset.X, Offset.Y);
						}
						// Without an LedFrame the LED area stays Rect.Empty; when present, only
						// its first four values are read.
						Rect led = Rect.Empty;
						if (prf.KeytopList[i].LedFrame != null)
						{
							String[] tmpLedFrame = prf.KeytopList[i].LedFrame.Split(',');
							double x = double.Parse(tmpLedFrame[0]);
							double y = double.Parse(tmpLedFrame[1]);
							double w = double.Parse(tmpLedFrame[2]);
							double h = double.Parse(tmpLedFrame[3]);
							led = new Rect(x, y, w, h);
							led.Offset(Offset.X, Offset.Y);
						}
						Key vkCode = toVkCode(prf.KeytopList[i].VKCode);


						KeytopList[i] = new KeytopEntry(
							type, prf.KeytopList[i].Name,
							(prf.KeytopList[i].Code), vkCode, prf.KeytopList[i].Group, frame, keyFrame, led);
					}
					if (ret == LibParam.AppError.NoError)
					{
						// Frames are adjusted before the union is taken, so KeytopFrame covers the
						// widened keys. An empty key list makes KeytopList[0] throw, which ends as
						// BadParam.
						AdjustKeboadFrame();
						KeytopFrame = KeytopList[0].Frame[0];
						for (int i = 0; i < KeytopList.Count(); i++)
						{
							// Rect.Union grows the field in place with each key's combined frame
							// rectangle.
							KeytopFrame.Union(LibUtil.UnionRect(ref KeytopList[i].Frame));
						}
					}
				}
				catch
				{
					ret = LibParam.AppError.BadParam;
				}
			}
			ProfilePath = (ret == LibParam.AppError.NoError) ? path : "";
			return ret;
		}

		/// <summary>
		/// Sub Adjust Keboad Frame W.
		/// </summary>
		/// <param name="right">The right.</param>
		/// <param name="left">The left.</param>
		private void AdjustKeboadFrame_SubW(double right, double left)
		{
			// Both edges are moved to the midpoint of the gap. Example: right=100, left=104 gives
			// width 4, cx=102 and newLeft=102. A frame ending at 100 grows to 102, and a frame
			// starting at 104 starts at 102 with its right edge kept.
			double width = left - right;
			double cx = right + (width / 2);
			double newLeft = left - (width / 2);
			int i;
			int j;

			for (i = 0; i < KeytopList.Count(); i++)
			{
				for (j = 0; j < KeytopList[i].Frame.Count(); j++)
				{
					// Matching uses exact double equality, and every frame in every key that
					// shares the edge is moved, whatever the key's type.
					if (KeytopList[i].Frame[j].Right == right)
					{
						KeytopList[i].Frame[j].Width = cx - KeytopList[i].Frame[j].X;
					}
					if (KeytopList[i].Frame[j].X == left)
					{
						// Width is computed from the old Right before X changes, so the frame's
						// right edge stays put.
						KeytopList[i].Frame[j].Width = KeytopList[i].Frame[j].Right - newLeft;
						KeytopList[i].Frame[j].X = newLeft;

					}
				}
			}
		}
		/// <summary>
		/// Sub Adjust Keboad Frame H.
		/// </summary>
		/// <param name="bottom">The bottom.</param>
		/// <param name="top">The top.</param>
		private void AdjustKeboadFrame_SubH(double bottom, double top)
		{
			// Vertical counterpart of the width routine: bottom=50, top=56 moves both edges to 53.
			double height = top - bottom;
			double cy = bottom + (height / 2);
			double newTop = top - (height / 2);
			int i;
			int j;

			for (i = 0; i < KeytopList.Count(); i++)
			{
				for (j = 0; j < KeytopList[i].Frame.Count(); j++)
				{
					if (KeytopList[i].Frame[j].Bottom == bottom)
					{
						KeytopList[i].Frame[j].Height = cy - KeytopList[i].Frame[j].Y;
					}
					if (KeytopList[i].Frame[j].Y == top)
					{
						// Height uses the old Bottom before Y is moved, so the bottom edge stays
						// fixed.
						KeytopList[i].Frame[j].Height = KeytopList[i].Frame[j].Bottom - newTop;
						KeytopList[i].Frame[j].Y = newTop;
					}
				}
			}

		}
		/// <summary>
		/// Adjusts the keboad frame.
		/// </summary>
		private void AdjustKeboadFrame()
		{
			// Gaps strictly between 0 and 6 units are closed. Touching frames (gap 0) and gaps of
			// 6 or more are left alone.
			const double th = 6;
			double chkZure;
			int i;
            int j;
            int k;

            // Compares every Button frame k against every Button frame t. Once a gap is closed it
            // becomes 0, so it fails the chkZure > 0 test on later passes.
            for (j = 0; j < KeytopList.Count(); j++)
			{
				if (KeytopList[j].Type == LibParam.KeytopEntryType.Button)
				{
					for (k = 0; k < KeytopList[j].Frame.Count(); k++)
					{
						for (i = 0; i < KeytopList.Count(); i++)
						{
							if (KeytopList[i].Type == LibParam.KeytopEntryType.Button)
							{
								for (int t = 0; t < KeytopList[i].Frame.Count(); t++)
								{
									chkZure = KeytopList[i].Frame[t].X - KeytopList[j].Frame[k].Right;
									if (chkZure > 0 && chkZure < th)
									{
										// Frame t must overlap k vertically, with k's top or
										// bottom inside t's span [Y, Bottom). A k that reaches
										// past t at both ends does not qualify.
										if (((KeytopList[i].Frame[t].Y <= KeytopList[j].Frame[k].Y)
												&& (KeytopList[j].Frame[k].Y < KeytopList[i].Frame[t].Bottom))
											|| ((KeytopList[i].Frame[t].Y <= KeytopList[j].Frame[k].Bottom)
												&& (KeytopList[j].Frame[k].Bottom < KeytopList[i].Frame[t].Bottom))
											)
										{
											AdjustKeboadFrame_SubW(KeytopList[j].Frame[k].Right, KeytopList[i].Frame[t].X);
										}
									}
									chkZure = KeytopList[i].Frame[t].Y - KeytopList[j].Frame[k].Bottom;
									if (chkZure > 0 && chkZure < th)
									{
										// Same test along the x axis before the vertical gap is
										// closed. Example: k Bottom 40 and t Y 43 meet at 41.5.
										if (((KeytopList[i].Frame[t].X <= KeytopList[j].Frame[k].X)
												&& (KeytopList[j].Frame[k].X < KeytopList[i].Frame[t].Right))
											|| ((KeytopList[i].Frame[t].X <= KeytopList[j].Frame[k].Right)
												&& (KeytopList[j].Frame[k].Right < KeytopList[i].Frame[t].Right))
											)
										{
											AdjustKeboadFrame_SubH(KeytopList[j].Frame[k].Bottom, KeytopList[i].Frame[t].Y);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens the keyboard.
		/// </summary>
		/// <param name="path">The Path.</param>
		/// <returns> Error code.</returns>
		public LibParam.AppError Open(string path)
		{
			LibParam.AppError result = LibParam.AppError.NoError;

			result = RkOpen(path);
			// AbortFirmwareUpdate still counts as a usable connection, so the device info is read
			// and that status is returned unless reading the info fails.
			if ((result == LibParam.AppError.NoError) || (result == LibParam.AppError.AbortFirmwareUpdate))
			{
				LibParam.AppError ret = CMD_GetDeviceInfo(out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);
				result = (ret != LibParam.AppError.NoError) ? ret : result;
			}
			return result;
		}

		/// <summary>
		/// Closes the keyboard.
		/// </summary>
		/// <returns> Error code.</returns>
		public LibParam.AppError Close()
		{
			return RkClose();
		}

		/// <summary>
		/// Gets the device information.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public LibParam.AppError GetDeviceInfo(string path)
		{
			LibParam.AppError ret = LibParam.AppError.NoError;

			// Fills the same three model and firmware fields that Open does, addressed by path.
			ret = RkGetKeyBoardInfo(path, out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);

			return ret;
		}


		/// <summary>
		/// Load device status.
		/// </summary>
		/// <param name="param">The parameter.</param>
		/// <param name="changed">The changed.</param>
		/// <returns> Error code.</returns>
		public LibParam.AppError LoadDeviceStatus(DeviceParamPart param, out bool changed)
		{
			LibParam.AppError ret = LibParam.AppError.NoError;
			// changed becomes true only when the read succeeds and the value differs from the
			// stored one. Other parts return NoError and false.
			changed = false;

			switch (param)
			{
				case DeviceParamPart.KeyCodeChangeStatus:
					LibParam.KeyCodeChange keycodeChange;
					ret = CMD_GetKeyCodeChange(out keycodeChange);
					if (ret == LibParam.AppError.NoError)
					{
						if (DeviceKeyCodeChange != keycodeChange)
						{
							changed = true;
							DeviceKeyCodeChange = keycodeChange;
						}
					}
					break;
				case DeviceParamPart.KeyLockStatus:
					LibParam.KeyLockFunction lockEnable;
					ret = CMD_GetKeyLockEnable(out lockEnable);
					if (ret == LibParam.AppError.NoError)
					{
						if (KeyLockEnable != lockEnable)
						{
							changed = true;
							KeyLockEnable = lockEnable;
						}
					}
					break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Load device parameters.
		/// </summary>
		/// <returns> Error code.</returns>
		public LibParam.AppError LoadDeviceParam()
		{
			LibParam.AppError ret = LibParam.AppError.NoError;
			LibParam.AppError tmpRet = LibParam.AppError.NoError;
			bool changed;

			if (tmpRet == LibParam.AppError.NoError)
			{
				// Resets per-key state first, so keys the device arrays do not cover (Code 0xFF,
				// for example) end up None, Unlock and transparent. Only ApcLevel slot 0 is reset.
				for (int j = 0; j < KeytopList.Count(); j++)
				{
					KeytopList[j].ApcLevel[0] = LibParam.ApcLevel.None;
					KeytopList[j].Lock = LibParam.KeytopLock.Unlock;
					for (int k = 0; k < KeytopList[j].UserColor.Count(); k++)
					{
						KeytopList[j].UserColor[k] = Color.FromArgb(0, 0, 0, 0);
					}
				}
			}
			if (tmpRet == LibParam.AppError.NoError)
			{
				int pData;
				tmpRet = CMD_GetBright(out pData);
				if (tmpRet == LibParam.AppError.NoError)
				{
					// The raw integer is cast straight to the enum without a range check.
					LedBrightness = (LibParam.LedBrightness)pData;
				}
				// HidWait runs after each command in this sequence, whether or not the command
				// succeeded.
				HidWait();
			}
			// Load APC Table
			if (SupportAPC)
			{
				if (tmpRet == LibParam.AppError.NoError)
				{
					LibParam.ApcLevel tmpSelect;
					tmpRet = CMD_GetOnPos_AllKey(out tmpSelect);
					if (tmpRet == LibParam.AppError.NoError)
					{
						ApcLevel = tmpSelect;
					}
					HidWait();
				}
				if (tmpRet == LibParam.AppError.NoError)
				{
					LibParam.ApcLevel[] tmpColor;
					tmpRet = CMD_GetOnPos(out tmpColor);
					if (tmpRet == LibParam.AppError.NoError)
					{
						for (int j = 0; j < KeytopList.Count(); j++)
						{
							if (KeytopList[j].Type == LibParam.KeytopEntryType.Button)
							{
								if (KeytopList[j].Code < 128)
								{
									// The per-key array is indexed by Code, so only Buttons with
									// Codes below 128 take a level.
									KeytopList[j].ApcLevel[0] = tmpColor[KeytopList[j].Code];
								}
							}
						}
					}
					HidWait();
				}
			}
			// Load RGBLED
			if (SupportRGBLED)
			{
				if (tmpRet == LibParam.AppError.NoError)
				{
					// Reads user LED slots 0 to 2. The loop stops at the first failing read, and a
					// key's UserColor slot i is written only when both the slot's LED read and its
					// indicator read succeed.
					for (int i = 0; (i < 3) && (tmpRet == LibParam.AppError.NoError); i++)
					{
						Color[] data;
						tmpRet = CMD_GetUserLedSetting(i, out data);
						if (tmpRet == LibParam.AppError.NoError)
						{
							HidWait();

							// Load indicator LED colors.
							Color[] indicator_led_data;
							tmpRet = CMD_GetIndicatorLed(i, out indicator_led_data);
							if (tmpRet == LibParam.AppError.NoError)
							{
								HidWait();

								for (int j = 0; j < KeytopList.Count(); j++)
								{
									if (KeytopList[j].Type == LibParam.KeytopEntryType.Button)
									{
										if (KeytopList[j].Code < 128)
										{
											KeytopList[j].UserColor[i] = data[KeytopList[j].Code];
										}
									}
									else if (KeytopList[j].Type == LibParam.KeytopEntryType.LedIndicator)
									{
										// Checks whether the code value is over array value.
										if (KeytopList[j].Code < indicator_led_data.Count())
										{
											// Set LED Color.
											KeytopList[j].UserColor[i] = indicator_led_data[KeytopList[j].Code];
										}
									}
								}
							}
						}
					}
				}
			}

			if (SupportIndicatorLedSettings && (tmpRet == LibParam.AppError.NoError))
			{
				HidWait();

				// Read device's indicator LED color
				Color[] data;
				tmpRet = CMD_GetIndicatorLed(0, out data);
				if (tmpRet == LibParam.AppError.NoError)
				{
					// An empty array leaves the previous indicator colour unchanged.
					if (data.Count() > 0)
					{
						IndicatorLedColor = data[0];
					}
				}
			}

			if (tmpRet == LibParam.AppError.NoError)
			{
				// The changed flags are not needed here; only the error codes decide whether
				// loading continues.
				tmpRet = LoadDeviceStatus(DeviceParamPart.KeyCodeChangeStatus, out changed);
			}
			if (tmpRet == LibParam.AppError.NoError)
			{
				tmpRet = LoadDeviceStatus(DeviceParamPart.KeyLockStatus, out changed);
			}
			// LoadProfile always sets this to true, so the lock table is read for every loaded
			// profile.
			if (SupportGamingSetting)
			{
				if (tmpRet == LibParam.AppError.NoError)
				{
					  LibParam.KeytopLock[] tmpLock;
					tmpRet = CMD_GetKeyLock(out tmpLock);
					if (tmpRet == LibParam.AppError.NoError)
					{
						for (int j = 0; j < KeytopList.Count(); j++)
						{
							if (KeytopList[j].Type == LibParam.KeytopEntryType.Button)
							{
								if (KeytopList[j].Code < 128)
								{
									KeytopList[j].Lock = tmpLock[KeytopList[j].Code];
								}
							}
						}
					}
					HidWait();
				}
			}
			if (SupportRGBLED)
			{
				if (tmpRet == LibParam.AppError.NoError)
				{
					LibParam.LedInterval interval;
					tmpRet = CMD_GetShootingInfo(out interval);
					if (tmpRet == LibParam.AppError.NoError)
					{
						LedShootingStarInterval = interval;
					}
					HidWait();
				}
			}
			// Returns the first failure, or NoError. Fields already updated before a failure keep
			// their new values.
			ret = tmpRet;

			return ret;
		}

		/// <summary>
		/// Stop keyboard effects.
		/// </summary>
		/// <returns>Error code.</returns>
		public LibParam.AppError StopEffect()
		{
			LibParam.AppError result = LibParam.AppError.NoError;
			if (SupportRGBLED)
			{
				// Keyboards without RGB LEDs send no command and report NoError.
				result = CMD_StopEffect();
			}
			return result;
		}

		public string hidPath
		{
			get
			{
				// The null test returns the same value either way. The setter ignores null, so the
				// property can never clear a stored value back to null.
				return ((_hidPath == null) ? null : _hidPath);
			}
			set
			{
				if (value != null) _hidPath = value;
			}
		}
		public string ModelNumber
		{
			get
			{
				// Same null-ignoring pattern as hidPath; Open and GetDeviceInfo fill the backing
				// field directly through their out arguments.
				return ((_ModelNumber == null) ? null : _ModelNumber);
			}
			set
			{
				if (value != null) _ModelNumber = value;
			}
		}
		public string FirmwareVersion
		{
			get
			{
				return ((_FirmwareVersion == null) ? null : _FirmwareVersion);
			}
			set
			{
				if (value != null) _FirmwareVersion = value;
			}
		}

		public string FirmwareVersionCompare
		{
			get
			{
				return ((_FirmwareVersionCompare == null) ? null : _FirmwareVersionCompare);
			}
			set
			{
				if (value != null) _FirmwareVersionCompare = value;
			}
		}

		public string ProfileExt
		{
			get
			{
				// Backed by _ProfileExt, which LoadProfile assigns directly, so a null ProfileExt
				// in the profile does get stored.
				return ((_ProfileExt == null) ? null : _ProfileExt);
			}
			set
			{
				if (value != null) _ProfileExt = value;
			}
		}

		public string ModelName
		{
			get
			{
				return ((_ModelName == null) ? null : _ModelName);
			}
			set
			{
				if (value != null) _ModelName = value;
			}
		}



		#endregion
	}
}
