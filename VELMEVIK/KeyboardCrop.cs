/*
 * A WPF control laid over the keyboard picture that turns mouse and drag-and-drop input into
 * changes on the keyboard held in AppParam.Device. Every handler casts that device to
 * KeyboardEntryR3 and hit-tests against its KeytopList through indexFromKeyframe. A left-button
 * drag captures the mouse, clears all Select flags, marks each key along the pointer path, and on
 * release applies the settings and clears the flags again. Dragging a ListBoxItem over the control
 * highlights the key under it in OnRender, and dropping writes that item's code into the key map.
 * Tooltips open on the UI thread once a background task sees the pointer rest on a key, and a
 * polling thread closes them after five seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Threading;
using SelviRen;
using Image = System.Windows.Controls.Image;

namespace VELMEVIK
{
	public class KeyboardCrop : Control
	{
		/// <summary>
		/// One tooltip shared by every instance, created along with the type.
		/// </summary>
		private static ToolTip tp = new ToolTip();
		/// <summary>
		/// Background wait that runs before the tooltip opens; a new one starts only when none
		/// exists or the previous one has completed.
		/// </summary>
		private Task ToolTipDispTask;
		static KeyboardCrop()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardCrop), new FrameworkPropertyMetadata(typeof(KeyboardCrop)));
		}

		/// <summary>
		/// Removes itself, so it runs only once per subscription.
		/// </summary>
		private void MyLoadedRoutedEventHandler(object sender, RoutedEventArgs e)
		{
			this.Loaded -= new RoutedEventHandler(this.MyLoadedRoutedEventHandler);
		}

		private static void KeyboardCrop_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Deadline in DateTime ticks after which an open tooltip is closed; each call to
		/// TooltipPollingStart pushes it forward.
		/// </summary>
		private long ticksTooltip;
		/// <summary>
		/// Keeps the polling thread's loop alive; clearing it, as CloseTooltip does, lets that
		/// thread exit.
		/// </summary>
		private bool enableTooltipPolling;
		private System.Threading.Thread TooltipPollingThread;
		/// <summary>
		/// Always closes any open tooltip first. A new tooltip is built and registered only when tp
		/// is null, with IsEnabled taken from dispSwitch. Because its opening handler marks the
		/// event handled and the service is disabled, WPF never shows it by itself; it appears only
		/// when Update_Tooltip sets IsOpen.
		/// </summary>
		public void ToolTip_DisplaySwitch(bool dispSwitch)
		{
			CloseTooltip();
			if (tp != null)
			{
				return;
			}

			tp = new ToolTip();
			tp.Content = "Tool";
			tp.FontFamily = new FontFamily("Segoe UI");
			tp.IsEnabled = dispSwitch;
			ToolTipService.SetToolTip(this, tp);
			ToolTipService.SetBetweenShowDelay(this, 100);
			ToolTipService.AddToolTipOpeningHandler(this, Tp_ToolTipOpening);
			ToolTipService.SetIsEnabled(this, false);
		}

		private void Tp_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Index of the key currently under a drag-and-drop, or -1 when there is none; OnRender
		/// draws the highlight only while it is set.
		/// </summary>
		int MouseDragIndex = -1;
		/// <summary>
		/// Paints a radial glow on one key, clipped to the union of its frames. The colour is used
		/// at alpha 144 in the centre and fades to alpha 0 at the edge.
		/// </summary>
		private void IllumiButton(ref DrawingContext dc, ref KeytopEntry drawKey, Color drawColor)
		{
			RadialGradientBrush brush = new RadialGradientBrush();
			drawColor.A = 144;
			brush.GradientStops.Add(new GradientStop(drawColor, 0));
			drawColor.A = 0;
			brush.GradientStops.Add(new GradientStop(drawColor, 1));

			Geometry geo = new RectangleGeometry(drawKey.Frame[0]);
			// The loop bound is the Keytop count while Frame is indexed, so both lists are used
			// with the same length.
			for (int i = 1; i < drawKey.Keytop.Count(); i++)
			{
				Geometry gg = new RectangleGeometry(drawKey.Frame[i]);
				geo = new CombinedGeometry(GeometryCombineMode.Union, geo, gg);
			}

			Rect illumeBounds = LibUtil.UnionRect(ref drawKey.Frame);
			dc.PushClip(geo);
			// Keys taller than 20 get a larger glow that is shifted upward. For a height of 40,
			// inflating by 5 gives 50, inflating by 50/8 = 6.25 per side gives 62.5, and the
			// rectangle then moves up by 62.5/8 = 7.8 units.
			if (illumeBounds.Height > 20)
			{
				illumeBounds.Inflate(5, 5);
				illumeBounds.Inflate((illumeBounds.Height / 8), (illumeBounds.Height / 8));
				illumeBounds.Offset(0, -(illumeBounds.Height / 8));
			}

			dc.DrawRoundedRectangle(brush, null, illumeBounds, 2, 2);
			dc.Pop();
		}


		/// <summary>
		/// Draws only the drop highlight. Nothing is drawn unless a drag is over a droppable key.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			if (MouseDragIndex != -1)
			{
				KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
				Rect rectKeytop = kb.KeytopList[MouseDragIndex].Keytop[0];

				// White models get a blue tint, other models white, for the fill (alpha 64), the
				// outline (alpha 240) and the glow (opaque).
				Color color = KeyboardEnumurator.isWhiteModel(kb.keyboardKeytopColor) ? Color.FromArgb(64, 128, 192, 255) : Color.FromArgb(64, 255, 255, 255);
				Color colorLine = KeyboardEnumurator.isWhiteModel(kb.keyboardKeytopColor) ? Color.FromArgb(240, 128, 192, 255) : Color.FromArgb(240, 255, 255, 255);
				Color colorIllumi = KeyboardEnumurator.isWhiteModel(kb.keyboardKeytopColor) ? Color.FromArgb(255, 128, 192, 255) : Color.FromArgb(255, 255, 255, 255);
				Brush brush = new SolidColorBrush(color);
				Pen pen = new Pen(new SolidColorBrush(colorLine), 1);

				// 表示反映

				Geometry geo = new RectangleGeometry(kb.KeytopList[MouseDragIndex].Frame[0]);
				for (int i = 1; i < kb.KeytopList[MouseDragIndex].Keytop.Count(); i++)
				{
					Geometry gg = new RectangleGeometry(kb.KeytopList[MouseDragIndex].Frame[i]);
					geo = new CombinedGeometry(GeometryCombineMode.Union, geo, gg);
				}
				dc.DrawGeometry(brush, pen, geo);

				IllumiButton(ref dc, ref kb.KeytopList[MouseDragIndex], colorIllumi);
			}

		}

		/// <summary>
		/// Clears the Select flag on every key. Callers redraw afterwards through InvalidateIllumi.
		/// </summary>
		private void ResetCrop()
		{
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
			for (int i = 0; i < kb.KeytopList.Length; i++)
			{
				kb.KeytopList[i].Select = false;
			}
		}

		/// <summary>
		/// Start of the next segment MarkButton walks; it is set on left-button down and advanced
		/// to the end point after each call.
		/// </summary>
		Point markFrom;
		/// <summary>
		/// Marks every Button entry on the straight line from markFrom to markTo. Stepping one unit
		/// along the longer axis means a fast drag still hits every key it passes. Example: from
		/// (0,0) to (10,4) gives n = 11 samples, with y rising by 4/11 per step. Already selected
		/// keys are skipped, so the redraw only happens when something new was added.
		/// </summary>
		private void MarkButton(Point markTo)
		{
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
			bool is_select = false;

			Point from;
			Point to;
			int n;
			double offs_x;
			double offs_y;
			double delta;

			// Steps along whichever axis has the larger travel, so no sample is more than one unit
			// apart on either axis.
			if (Math.Abs(markTo.X - markFrom.X) >= Math.Abs(markTo.Y - markFrom.Y))
			{
				from = markFrom.X <= markTo.X ? markFrom : markTo;
				to = markFrom.X <= markTo.X ? markTo : markFrom;
				// The count comes from truncated coordinates. For X from 2.7 to 5.2 it is 5 - 2 +
				// 1 = 4 samples, at 2.7, 3.7, 4.7 and 5.7.
				n = (int)to.X - (int)from.X + 1;
				delta = to.Y - from.Y;

				for (int i = 0; i < n; i++)
				{
					offs_x = from.X + i;
					offs_y = from.Y + delta * i / n;
					int index = indexFromKeyframe(offs_x, offs_y);
					if (index != -1 && kb.KeytopList[index].Type == LibParam.KeytopEntryType.Button && kb.KeytopList[index].Select == false)
					{
						kb.KeytopList[index].Select = true;
						is_select = true;
					}
				}
			}
			else
			{
				from = markFrom.Y <= markTo.Y ? markFrom : markTo;
				to = markFrom.Y <= markTo.Y ? markTo : markFrom;
				n = (int)to.Y - (int)from.Y + 1;
				delta = to.X - from.X;

				for (int i = 0; i < n; i++)
				{
					offs_x = from.X + delta * i / n;
					offs_y = from.Y + i;
					int index = indexFromKeyframe(offs_x, offs_y);
					if (index != -1 && kb.KeytopList[index].Type == LibParam.KeytopEntryType.Button && kb.KeytopList[index].Select == false)
					{
						kb.KeytopList[index].Select = true;
						is_select = true;
					}
				}
			}

			// The next mouse move continues from here, so consecutive segments join without gaps.
			markFrom = markTo;
			if (is_select)
			{
				InvalidateIllumi();
			}
		}


		/// <summary>
		/// Right-click only picks the scan key and never starts a selection.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonDown(e);
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;

			// Right-click only changes the scan key while the APC tab is active. The redraw is
			// skipped when the key is unchanged.
			if (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC)
			{
				Point markPoint = e.GetPosition(this);
				int index = indexFromKeyframe(markPoint.X, markPoint.Y);
				if (index != -1 && kb.KeytopList[index].Type == LibParam.KeytopEntryType.Button)
				{
					if (AppParam.Kyboard_ScanStroke != kb.KeytopList[index].Code)
					{
						AppParam.Kyboard_ScanStroke = kb.KeytopList[index].Code;
						InvalidateIllumi();
					}
				}
			}

		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;

			// Capture keeps mouse moves and the button release arriving even when the pointer
			// leaves the control. OnMouseMove and OnMouseLeftButtonUp use IsMouseCaptured as the
			// sign that a drag is in progress.
			this.CaptureMouse();

			// Each new press discards the previous selection before marking starts at the press
			// point.
			ResetCrop();
			InvalidateIllumi();

			markFrom = e.GetPosition(this);
			MarkButton(markFrom);

			if (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC)
			{
				Point markPoint = e.GetPosition(this);
				int index = indexFromKeyframe(markPoint.X, markPoint.Y);
				if (index != -1 && kb.KeytopList[index].Type == LibParam.KeytopEntryType.Button)
				{
					if (AppParam.Kyboard_ScanStroke != kb.KeytopList[index].Code)
					{
						AppParam.Kyboard_ScanStroke = kb.KeytopList[index].Code;
						InvalidateIllumi();
					}

					// While a set or clear paint colour for the APC mash assist is chosen, the
					// colour is switched to match the clicked key. A key whose flag is off for the
					// selected Separate function gets the set colour, and one whose flag is on
					// gets the clear colour. Separate1 to Separate4 map to slots 0 to 3, and any
					// other function leaves the colour unchanged.
					if (AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicSet || AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicClear)
					{
						// APC連射
						int dyIdx = kb.ApcFunction == LibParam.FunctionItem.Separate1 ? 0 :
							kb.ApcFunction == LibParam.FunctionItem.Separate2 ? 1 :
							kb.ApcFunction == LibParam.FunctionItem.Separate3 ? 2 :
							kb.ApcFunction == LibParam.FunctionItem.Separate4 ? 3 : -1;
						if (dyIdx != -1)
							AppParam.PaintColor.color = kb.KeytopList[index].MashAssist[dyIdx] == false ? AppParam.ColorButtonApcDyncamicSet : AppParam.ColorButtonApcDyncamicClear;
					}
					else if (AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapSet || AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapClear)
					{
						// APCホールドスワップ
						int hsIdx = kb.ApcFunction == LibParam.FunctionItem.Separate1 ? 0 :
							kb.ApcFunction == LibParam.FunctionItem.Separate2 ? 1 :
							kb.ApcFunction == LibParam.FunctionItem.Separate3 ? 2 :
							kb.ApcFunction == LibParam.FunctionItem.Separate4 ? 3 : -1;
						if (hsIdx != -1)
							AppParam.PaintColor.color = kb.KeytopList[index].HoldSwap[hsIdx] == false ? AppParam.ColorButtonApcHoldSwapSet : AppParam.ColorButtonApcHoldSwapClear;
					}
				}
			}
		}

		/// <summary>
		/// Acts only if this control holds the capture, that is, only at the end of a drag started
		/// here. The selection is applied through the device view before it is cleared.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			if (this.IsMouseCaptured)
			{
				this.ReleaseMouseCapture();
				MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
				if (mainwin != null)
				{
					mainwin.device_view.ApplySetting();
					mainwin.device_view.keyboard_illum.InvalidateVisual();
				}
				ResetCrop();
				InvalidateIllumi();
			}
		}

		/// <summary>
		/// Time of the last change of hovered key; the background task waits until 150 ms have
		/// passed since then.
		/// </summary>
		ulong ToolTipDispDelay = (ulong)Environment.TickCount;
		/// <summary>
		/// Key the tooltip is waiting for or showing. -1 means none and stops a pending wait. The
		/// start value -2 matches no index and not -1, so the first hover always counts as a
		/// change.
		/// </summary>
		int ToolTipDispKey = -2;

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int index;
			if (this.IsMouseCaptured)
			{
				Point markPoint = e.GetPosition(this);
				MarkButton(markPoint);
			}

			// Shows the hand cursor over a key in the APC tab, or in the illumination tab only
			// while NormalMode is None; the arrow is shown everywhere else.
			MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
			bool isSetCursorOfHand = false;
			Point pos = e.GetPosition(this);
			index = indexFromKeyframe(pos.X, pos.Y);
			if (index != -1)
			{
				if (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC)
				{
					mainwin.Cursor = Cursors.Hand;
					isSetCursorOfHand = true;
				}
				else if (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_ILLUMINATION)
				{
					if ((AppParam.Device as KeyboardEntryR3).NormalMode == KeyboardEntryR3.X1_IllumiEffect.None)
					{
						mainwin.Cursor = Cursors.Hand;
						isSetCursorOfHand = true;
					}
				}
			}
			if (!isSetCursorOfHand)
			{
				mainwin.Cursor = Cursors.Arrow;
			}

			Update_Tooltip(index);
		}

		/// <summary>
		/// Leaving all keys or dragging closes the tooltip. Moving onto a different key restarts
		/// the 150 ms delay and, when no wait is running, starts one.
		/// </summary>
		private void Update_Tooltip(int indexKey)
        {
			if(tp != null)
            {
				if (indexKey == -1 || this.IsMouseCaptured)
				{
					ToolTipDispKey = -1;
					CloseTooltip();
				}
				else
				{
					if(tp.IsEnabled && ToolTipDispKey != indexKey)
                    {
						ToolTipDispDelay = (ulong)Environment.TickCount;
						CloseTooltip();
						ToolTipDispKey = indexKey;

						if (ToolTipDispTask == null || ToolTipDispTask.IsCompleted)
						{
							ToolTipDispTask = Task.Run(() =>
							{
								// Loops until 150 ms have passed since the last key change. Each
								// round lasts until two mouse readings 20 ms apart are equal, so a
								// moving pointer keeps the tooltip from opening.
								while(ToolTipDispKey != -1 && (ulong)Environment.TickCount < ToolTipDispDelay + 150)
                                {
									System.Drawing.Point startPoint;
									System.Drawing.Point endPoint;
									do
									{
										startPoint = System.Windows.Forms.Control.MousePosition;
										System.Threading.Thread.Sleep(20);
										endPoint = System.Windows.Forms.Control.MousePosition;
									} while (startPoint.X != endPoint.X || startPoint.Y != endPoint.Y);
								}
	
								if (ToolTipDispKey != -1)
								{
									Application.Current.Dispatcher.BeginInvoke(new Action(delegate ()
									{
										// The key is found again from the current pointer position
										// on the UI thread, because the pointer may have moved to
										// another key during the wait.
										System.Drawing.Point pt = System.Windows.Forms.Control.MousePosition;
										Point point = this.PointFromScreen(new Point(pt.X, pt.Y));
										ToolTipDispKey = indexFromKeyframe(point.X, point.Y);
										if (ToolTipDispKey != -1)
										{
											tp.Tag = ToolTipDispKey;
											if ((int)tp.Tag != -1)
											{
												// The handler may leave Content null, in which case
												// the tooltip stays closed and no auto-close timer
												// starts.
												ToolTipEventHandler2(tp, null);
												if (tp.Content != null)
												{
													tp.IsOpen = true;
													TooltipPollingStart();
												}
											}
										}
									}));
								}
							});
						}
					}
				}

			}

		}

		private void TooltipPollingStart()
		{
			// 50,000,000 ticks of 100 ns is five seconds from now. A thread is started only when
			// none is polling; otherwise only the deadline moves.
			ticksTooltip = System.DateTime.Now.Ticks + 50000000;
			if (enableTooltipPolling == false)
			{
				enableTooltipPolling = true;
				TooltipPollingThread = new System.Threading.Thread(() =>
				{
					while (enableTooltipPolling)
					{
						// Sleeps for the remaining milliseconds, limited to between 0 and 100, so
						// a deadline that is moved or cleared is noticed within 100 ms. With 5 s
						// left this sleeps 100 ms.
						int sleepTime = (int)(ticksTooltip - System.DateTime.Now.Ticks) / 10000;
						System.Threading.Thread.Sleep(Math.Max(0, Math.Min(100, sleepTime)));
						if (ticksTooltip - System.DateTime.Now.Ticks <= 0 && enableTooltipPolling)
						{
							enableTooltipPolling = false;
							System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
							{
								if (tp != null && tp.IsOpen)
								{
									tp.IsOpen = false;
								}
							}));
						}
					}
				});
				TooltipPollingThread.Start();
			}
		}

		/// <summary>
		/// Besides hiding the tooltip, this stops the polling thread, and setting ToolTipDispKey to
		/// -1 makes a pending wait end without opening anything.
		/// </summary>
		public void CloseTooltip()
		{
			if (tp.IsOpen == true)
			{
				tp.IsOpen = false;
			}
			enableTooltipPolling = false;
			ticksTooltip = 0;
			ToolTipDispKey = -1;
		}

		/// <summary>
		/// Content is cleared first so that a stale text is not shown when the control panel
		/// handler sets none. The event args passed on are null.
		/// </summary>
		private void ToolTipEventHandler2(object sender, ToolTipEventArgs e)
		{
			tp.Content = null;

			MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
			if (mainwin != null)
			{
				mainwin.controlPanel.ToolTipEventHandler(sender, e);
			}
		}

		/// <summary>
		/// Tracks the droppable key under the dragged item and redraws only when it changes.
		/// isDropEnable turns a key that is not droppable into -1.
		/// </summary>
		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			base.OnPreviewDragOver(e);

			Point cPoint = e.GetPosition(this);
			int index = isDropEnable(indexFromKeyframe(cPoint.X, cPoint.Y));
			if (index != MouseDragIndex)
			{
				MouseDragIndex = index;
				InvalidateVisual();
			}
		}

		protected override void OnPreviewDragLeave(DragEventArgs e)
		{
			base.OnPreviewDragLeave(e);
			MouseDragIndex = -1;
			InvalidateVisual();
		}

		/// <summary>
		/// Accepts only a ListBoxItem whose Tag is a string holding an integer, and only while a
		/// droppable key is highlighted. The highlight is cleared whether or not the drop changed
		/// anything.
		/// </summary>
		protected override void OnPreviewDrop(DragEventArgs e)
		{
			base.OnPreviewDrop(e);
			ListBoxItem t = e.Data.GetData(typeof(ListBoxItem)) as ListBoxItem;
			if (t != null && MouseDragIndex != -1)
			{
				// The target keymap side comes from the displayed surface and side. Default_Normal is used
				// when no A to D surface is selected.
				KeyboardEntryR3.R3_KeymapSide SIDE = KeyboardEntryR3.R3_KeymapSide.Default_Normal;
				if (AppParam.keymapDispSurface == AppParam.KeymapSurface.A_Surface)
				{
					SIDE = AppParam.keymapDispSide == AppParam.KeymapSide.Normal ? KeyboardEntryR3.R3_KeymapSide.A_Normal : KeyboardEntryR3.R3_KeymapSide.A_Function;
				}
				else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface)
				{
					SIDE = AppParam.keymapDispSide == AppParam.KeymapSide.Normal ? KeyboardEntryR3.R3_KeymapSide.B_Normal : KeyboardEntryR3.R3_KeymapSide.B_Function;
				}
				else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface)
				{
					SIDE = AppParam.keymapDispSide == AppParam.KeymapSide.Normal ? KeyboardEntryR3.R3_KeymapSide.C_Normal : KeyboardEntryR3.R3_KeymapSide.C_Function;
				}
				else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface)
				{
					SIDE = AppParam.keymapDispSide == AppParam.KeymapSide.Normal ? KeyboardEntryR3.R3_KeymapSide.D_Normal : KeyboardEntryR3.R3_KeymapSide.D_Function;
				}

				int dropMapCode;
				// A Tag that does not parse leaves the key map and the changed flag untouched.
				bool r = Int32.TryParse((string)t.Tag, out dropMapCode);
				if (r)
				{
					KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
					if (kb != null)
					{
						// The key position passed is the key's Code minus one, and the change is
						// then marked as unsaved in the main window.
						kb.R3_SetKeyCode(SIDE, kb.KeytopList[MouseDragIndex].Code - 1, dropMapCode, true);
						((MainWindow)Application.Current.MainWindow).SetDeviceSettingsChanged(true);
					}
				}
			}
			MouseDragIndex = -1;
			InvalidateVisual();
			InvalidateIllumi();
		}

		/// <summary>
		/// Called after every change to the Select flags or the scan key so that the device view's
		/// keyboard_illum element is redrawn; it does nothing while there is no main window.
		/// </summary>
		private void InvalidateIllumi()
		{
			MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
			if (mainwin != null)
			{
				mainwin.device_view.keyboard_illum.InvalidateVisual();
			}
		}

		/// <summary>
		/// Returns the index of the first Button entry whose frame contains the point, or -1. Earlier
		/// entries win where frames overlap.
		/// </summary>
		public int indexFromKeyframe(double px, double py)
		{
			int result = -1;
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
			// The outer loop stops at the first match, which makes earlier entries win.
			for (int i = 0; result == -1 && i < kb.KeytopList.Count(); i++)
			{
				for (int j = 0; j < kb.KeytopList[i].Keytop.Count(); j++)
				{
					if (kb.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
					{
						Rect rc = kb.KeytopList[i].Frame[j];
						if (rc.Contains(px, py))
						{
							result = i;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Like indexFromKeyframe, but tests the Keytop rectangles instead of Frame and accepts
		/// entries of any type. The first match wins.
		/// </summary>
		public int indexFromKeytop(double px, double py)
		{
			int result = -1;
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
			for (int i = 0; result == -1 && i < kb.KeytopList.Count(); i++)
			{
				for (int j = 0; j < kb.KeytopList[i].Keytop.Count(); j++)
				{
					if (kb.KeytopList[i].Keytop[j].Contains(px, py))
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the index unchanged, or -1 when the Function side is shown and the key's Normal-side
		/// code on the current surface is 0x1000.
		/// </summary>
		private int isDropEnable(int index)
		{
			KeyboardEntryR3 kb = AppParam.Device as KeyboardEntryR3;
			if (index != -1)
			{
				if (AppParam.keymapDispSide == AppParam.KeymapSide.Function)
				{
					int code;
					// The Normal side of the shown surface is checked. A and any surface other
					// than B, C or D fall back to A_Normal.
					KeyboardEntryR3.R3_KeymapSide side = (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface) ? KeyboardEntryR3.R3_KeymapSide.B_Normal :
						(AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface) ? KeyboardEntryR3.R3_KeymapSide.C_Normal :
						(AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface) ? KeyboardEntryR3.R3_KeymapSide.D_Normal : KeyboardEntryR3.R3_KeymapSide.A_Normal;
					kb.R3_GetKeyCode(side, kb.KeytopList[index].Code - 1, out code);
					if (code == 0x1000)
					{
						index = -1;
					}
				}
			}

			return index;
		}

	}
}
