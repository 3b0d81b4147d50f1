/*
 * A WPF dialog that lets the user choose a printer, adjust zoom and X/Y offset in millimetres,
 * preview the keyboard wallpaper template and print it. The printer list comes from the print
 * server, and each printer's settings are stored in and restored from a per-printer profile file
 * through rundll32 printui commands. Spinner changes only record a timestamp. A background thread
 * polls it and, once 300 ms pass without a new change, queues a preview render on the dispatcher;
 * printer and checkbox changes redraw at once. Draw_PrintImage does the drawing for both preview
 * and print and reports when the template is larger than the page.
 */
using Microsoft.VisualBasic;
using VELMEVIK.Properties;
using SelviRen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    public partial class DialogPrint : Window
    {
        /// <summary>
        /// Template geometry in millimetres for the full-size layout, converted with printUnit when
        /// drawn. Index 0 is the outer template bounds; its negated X/Y becomes the shift that
        /// moves everything to the origin. Index 1 is the key-top panel. Entries from index 3 keep
        /// right and bottom edges in their Width/Height slots, so they must go through the
        /// conversion in Draw_PrintImage before use.
        /// </summary>
        public List<Rect> keyFull = new List<Rect>() {
            new Rect(-26.31, -28.24, 508d, 210d),
            new Rect(0d, 0d, 455.37, 153.52),
            new Rect(428.09, 3.750000000000001, 11.6, 11.6),
            new Rect(6.7, 21.02, 29.5, 43.82),
            new Rect(44.8, 21.02, 124.75, 43.82),
            new Rect(130.53, 21.02, 210.48, 43.82),
            new Rect(216.25, 21.02, 296.2, 43.82),
            new Rect(301.98, 21.02, 362.88, 43.82),
            new Rect(368.65, 21.02, 448.6, 43.82),
            new Rect(301.98, 49.6, 362.88, 91.45),
            new Rect(321.03, 106.75, 343.83, 148.6),
            new Rect(301.98, 125.8, 362.88, 148.6),
            new Rect(6.7, 49.6, 296.2, 148.6),
            new Rect(368.65, 49.6, 448.6, 148.6)
        };

        /// <summary>
        /// Same layout as keyFull with one key region fewer and a narrower panel. Draw_PrintImage
        /// picks it whenever tenkeyType is not Full.
        /// </summary>
        public List<Rect> keyTKLess = new List<Rect>() {
            new Rect(-25.21, -28.24, 393.89, 210d),
            new Rect(0d, 0d, 369.58, 153.52),
            new Rect(342.3, 3.750000000000001, 11.6, 11.6),
            new Rect(6.7, 21.02, 29.5, 43.82),
            new Rect(44.8, 21.02, 124.75, 43.82),
            new Rect(130.53, 21.02, 210.48, 43.82),
            new Rect(216.25, 21.02, 296.2, 43.82),
            new Rect(301.98, 21.02, 362.88, 43.82),
            new Rect(301.98, 49.6, 362.88, 91.45),
            new Rect(321.03, 106.75, 343.83, 148.6),
            new Rect(301.98, 125.8, 362.88, 148.6),
            new Rect(6.7, 49.6, 296.2, 148.6),
        };



        /// <summary>
        /// Bit flags that are meant to be combined. DrawText tests horizontal alignment in the
        /// order Center, Left, Right, and vertical placement in the order VCenter, Bottom, falling
        /// back to top. Light is tested before Bold, so Light wins when both are set.
        /// </summary>
        public enum DTFormat
        {
            Left = 1, Center = 2, Right = 4,
            Top = 16, VCenter = 32, Bottom = 64,
            Normal = 0, Light = 4096, Bold = 8192
        }
        /// <summary>
        /// A snapshot of one printer's queue, ticket and page geometry. Sizes are kept both in WPF
        /// device-independent units (1/96 inch) and in millimetres.
        /// </summary>
        private class PrintInfo
        {
            public string printerName;
            public PrintQueue queue;
            public PrintTicket ticket;
            public PageImageableArea area;
            public double pageSizeWi;
            public double pageSizeHi;
            public bool isColor;
            public bool isPortrait;
            public double mmPw;
            public double mmPh;
            public double mmWi;
            public double mmHi;
            /// <summary>
            /// Set when the user ticket could not be read and the default ticket was used instead.
            /// Check_PrinterSettings shows a warning when it sees this flag.
            /// </summary>
            public bool isError = false;

            /// <summary>
            /// Reads the queue's user print ticket first. If any step throws, it repeats the same
            /// steps with the queue's default ticket. An exception inside that fallback is not
            /// caught here and reaches the caller.
            /// </summary>
            public PrintInfo(string iPrinterName)
            {
                try
                {
                    LocalPrintServer pserver = new LocalPrintServer();
                    queue = pserver.GetPrintQueue(iPrinterName);
                    ticket = queue.UserPrintTicket;
                    printerName = iPrinterName;
                    area = queue.GetPrintCapabilities(ticket).PageImageableArea;
                    pageSizeWi = (double)ticket.PageMediaSize.Width;
                    pageSizeHi = (double)ticket.PageMediaSize.Height;
                    isColor = ticket.OutputColor == OutputColor.Color;
                    isPortrait = ticket.PageOrientation == PageOrientation.Portrait ||
                                 ticket.PageOrientation == PageOrientation.ReversePortrait;
                    // Converts 1/96-inch units to millimetres; an A4 width of about 793.7 units
                    // gives 210 mm.
                    mmPw = pageSizeWi * 25.4 / 96.0;
                    mmPh = pageSizeHi * 25.4 / 96.0;
                    // The printable extent is measured from the page edge, so the imageable origin
                    // is added to the extent.
                    mmWi = (area.OriginWidth + area.ExtentWidth) * 25.4 / 96.0;
                    mmHi = (area.OriginHeight + area.ExtentHeight) * 25.4 / 96.0;
                    // Swaps page width and height for landscape orientations. Draw_PrintImage
                    // later treats mmPw >= mmPh as landscape.
                    if (!this.isPortrait)
                    {
                        LibUtil.Swap<double>(ref mmPw, ref mmPh);
                    }
                }
                catch
                {
                    // Same computation as the try block, but using DefaultPrintTicket.
                    this.isError = true;
                    LocalPrintServer pserver = new LocalPrintServer();
                    queue = pserver.GetPrintQueue(iPrinterName);
                    ticket = queue.DefaultPrintTicket;
                    printerName = iPrinterName;
                    area = queue.GetPrintCapabilities(ticket).PageImageableArea;
                    pageSizeWi = (double)ticket.PageMediaSize.Width;
                    pageSizeHi = (double)ticket.PageMediaSize.Height;
                    isColor = ticket.OutputColor == OutputColor.Color;
                    isPortrait = ticket.PageOrientation == PageOrientation.Portrait ||
                                 ticket.PageOrientation == PageOrientation.ReversePortrait;
                    mmPw = pageSizeWi * 25.4 / 96.0;
                    mmPh = pageSizeHi * 25.4 / 96.0;
                    mmWi = (area.OriginWidth + area.ExtentWidth) * 25.4 / 96.0;
                    mmHi = (area.OriginHeight + area.ExtentHeight) * 25.4 / 96.0;
                    if (!this.isPortrait)
                    {
                        LibUtil.Swap<double>(ref mmPw, ref mmPh);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the printer-preferences process while it runs and is null otherwise. Closing and
        /// activation use it to bring that window forward.
        /// </summary>
        private Process printDialogProcess = null;
        /// <summary>
        /// Chooses between keyFull and keyTKLess. It is read from the current device in the
        /// constructor.
        /// </summary>
        KeyboardEntryR3.R3_KeyboardTenkeyType tenkeyType = KeyboardEntryR3.R3_KeyboardTenkeyType.Full;
        /// <summary>
        /// Loop flag for updatePreviewThread; Window_Closing clears it and joins the thread.
        /// </summary>
        private bool enablePreviewThread = true;
        private Thread updatePreviewThread;
        /// <summary>
        /// Tick count of the latest preview request, or UInt64.MaxValue once that request has been
        /// dispatched. Its starting value of 0 makes the thread render one preview right after
        /// startup.
        /// </summary>
        private ulong lastUpdate;
        private ulong updateDelay = 300;   // ms


        /// <summary>
        /// Wires the Escape key and the main window's close request, applies the theme, and loads
        /// the saved zoom, offsets and printer. It then starts the preview thread and queues a
        /// printer-settings check to run after construction.
        /// </summary>
        public DialogPrint()
        {
            InitializeComponent();

            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
            ((MainWindow)Application.Current.MainWindow).CloseSubDialog += new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);
            Apply_AppTheme();

            // Only a KeyboardEntryR3 device supplies a tenkey type; any other device keeps the
            // Full layout.
            KeyboardEntryR3 setting = AppParam.Device as KeyboardEntryR3;
            if (setting != null)
            {
                tenkeyType = setting.keyboardTenkeyType;
            }

            // Each spinner starts from its saved AppParam value. Every change goes through
            // ChangedHandler into the delayed preview.
            spnPrintZoom.Init(AppParam.PrintZoom, 0, 10, 0.1);
            spnPrintZoom.ChangedValue += ChangedHandler;
            spnPrintOffsetX.Init(AppParam.PrintOffsetX, -10, 10, 0.1);
            spnPrintOffsetX.ChangedValue += ChangedHandler;
            spnPrintOffsetY.Init(AppParam.PrintOffsetY, -10, 10, 0.1);
            spnPrintOffsetY.ChangedValue += ChangedHandler;

            string[] outPrinterList;
            string defPrinter;
            // defPrinter comes back as the system default printer, or as the first sorted name
            // when there is no default.
            Enum_PrinterList(out outPrinterList, out defPrinter);

            // The saved printer name overrides the default only while that printer still exists in
            // the list.
            for (int i = 0; i < outPrinterList.Count(); i++)
            {
                if (outPrinterList[i] == AppParam.PrinterName)
                {
                    defPrinter = AppParam.PrinterName;
                    break;
                }
            }
            cmbPrinterList.ItemsSource = outPrinterList;
            cmbPrinterList.SelectedItem = defPrinter;
            // A stored profile for the chosen printer is applied to the printer before any preview
            // or print uses it.
            if (cmbPrinterList.Items.Count > 0)
            {
                string profPath = Get_PrinterProfilePath(defPrinter);
                if (File.Exists(profPath))
                {
                    Load_PrinterProfile(defPrinter, profPath);
                }
            }
            else
            {
                // With no printers installed, neither printer settings nor printing can work, so
                // both buttons are disabled.
                this.buttonPrinterSetting.IsEnabled = false;
                this.buttonOK.IsEnabled = false;
            }

            chkPrintImageAll.IsChecked = AppParam.PrintKeyboardImageAll;

            enablePreviewThread = true;
            // The thread runs Update_DelayPreviewThread until enablePreviewThread is cleared in
            // Window_Closing.
            updatePreviewThread = new Thread(() => Update_DelayPreviewThread());
            updatePreviewThread.Start();

            // BeginInvoke defers the check until the dispatcher has processed the work ahead of
            // it. The warning inside is shown only if the window is visible by then.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Check_PrinterSettings()));
        }

        /// <summary>
        /// Builds a PrintInfo for the selected printer and warns when its user ticket had to be
        /// replaced by the default one. Does nothing when no printer is selected.
        /// </summary>
        private void Check_PrinterSettings()
        {
            string selectedPrinter = this.cmbPrinterList.SelectedItem as string ?? "";
            if (selectedPrinter == "") return;

            PrintInfo pi = new PrintInfo(selectedPrinter);
            if (pi.isError && IsVisible)
            {
                AppUtil2.MessageBox(this, Properties.Resources.PrintPrinterSettingsError);
            }
        }

        /// <summary>
        /// Loads the close icon for the current theme from the application resources, and sets the
        /// preview background and border to dark or light greys.
        /// </summary>
        private void Apply_AppTheme()
        {
            string theme = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark" : "Light";
            string path = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
            this.button_close.Content = new Image() { Source = new BitmapImage(new Uri(path, UriKind.Absolute)), Stretch = Stretch.None };

            Color clr = AppParam.AppTheme == LibParam.AppTheme.Dark ? Color.FromRgb(50, 50, 50) : Color.FromRgb(206, 206, 206);
            this.previewBack.Background = new SolidColorBrush(clr);
            clr = AppParam.AppTheme == LibParam.AppTheme.Dark ? Color.FromRgb(66, 66, 66) : Color.FromRgb(190, 190, 190);
            this.previewBack.BorderBrush = new SolidColorBrush(clr);
        }

        /// <summary>
        /// Copies the dialog controls into AppParam. Both OK and Cancel call this, so the values
        /// are kept even when the user cancels.
        /// </summary>
        private void Store_AppSettings()
        {
            AppParam.PrinterName = cmbPrinterList.SelectedItem as string ?? "";
            AppParam.PrintZoom = spnPrintZoom.GetValue();
            AppParam.PrintOffsetX = spnPrintOffsetX.GetValue();
            AppParam.PrintOffsetY = spnPrintOffsetY.GetValue();
            AppParam.PrintKeyboardImageAll = chkPrintImageAll.IsChecked.Value;
        }

        /// <summary>
        /// Closing is refused while the printer-preferences process is running. Otherwise it stops
        /// and joins the preview thread so no render is queued afterwards, unhooks handlers, and
        /// deletes profile files of other printers.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (printDialogProcess != null)
            {
                // Editorが起動中はダイアログを閉じさせない.
                Interaction.AppActivate(printDialogProcess.Id);
                e.Cancel = true;
                return;
            }

            if (updatePreviewThread != null)
            {
                enablePreviewThread = false;
                updatePreviewThread.Join();
            }

            spnPrintZoom.ChangedValue -= ChangedHandler;
            this.PreviewKeyDown -= new KeyEventHandler(HandleEsc);
            ((MainWindow)Application.Current.MainWindow).CloseSubDialog -= new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);

            Clear_PrinterProfile();
        }

        /// <summary>
        /// Escape closes the window without setting DialogResult.
        /// </summary>
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// A close request from the main window is handled like Cancel, so the settings are stored
        /// too.
        /// </summary>
        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            this.button_cancel_Click(null, null);
        }

        /// <summary>
        /// Dragging starts only when the pointer is inside borderWindow's bounds.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rect rc = new Rect(0, 0, this.borderWindow.ActualWidth, this.borderWindow.ActualHeight);
            if (rc.Contains(e.GetPosition(this.borderWindow)))
            {
                this.DragMove();
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Store_AppSettings();

            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Stores the settings and prints when the device is a KeyboardEntryR3. The dialog closes
        /// only on NoError, so a print error or a declined oversize prompt keeps it open. For other
        /// devices nothing is printed and the dialog closes as successful.
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            Store_AppSettings();

            if (AppParam.Device is KeyboardEntryR3)
            {
                ret = this.Print_WallPaperImage();
            }
            if (ret == LibParam.AppError.NoError)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// If the printer-preferences process is still open, activating this window passes focus to
        /// it. Activation failures are only logged.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                // editor表示がある場合は、アクティブにする.
                if (printDialogProcess != null)
                {
                    Interaction.AppActivate(printDialogProcess.Id);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Profile path is the AppData work folder plus the printer name with spaces replaced by
        /// underscores plus the profile extension, e.g. "Office Printer" becomes "Office_Printer"
        /// followed by that extension.
        /// </summary>
        private string Get_PrinterProfilePath(string printerName)
        {
            string settingPath;

            settingPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + AppParam.APP_WORK_PATH;
            return settingPath + printerName.Replace(" ", "_") + AppParam.PRINTER_INI_EXT;
        }

        /// <summary>
        /// Deletes every file in the profile folder whose path contains the profile extension,
        /// except the current printer's profile. The comparison is case-sensitive, so a name
        /// differing only in case is deleted too.
        /// </summary>
        private void Clear_PrinterProfile()
        {
            string settingFileName = Get_PrinterProfilePath(AppParam.PrinterName);
            string[] list = Directory.GetFiles(Path.GetDirectoryName(settingFileName));
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].IndexOf(AppParam.PRINTER_INI_EXT) != -1)
                {
                    if (String.Compare(list[i], settingFileName, false) != 0)
                    {
                        // 現在のプリンター以外なら削除.
                        LibUtil.FileDelete(list[i]);
                    }
                }
            }
        }

        /// <summary>
        /// プリンターの設定をファイルに保存する.
        /// </summary>
        public void Save_PrinterProfile(string printerName, string settingFileName)
        {
            try
            {
                // PrintUIEntry /Ss stores the named printer's settings into the file given by /a,
                // and /q suppresses messages.
                string commandLine = string.Format("printui.dll,PrintUIEntry /q /Ss /n \"{0}\" /a \"{1}\"", printerName, settingFileName);

                // Processオブジェクト
                using (Process myProcess = Process.Start("rundll32.exe", commandLine))
                {
                    // Blocks the caller for up to 30 seconds while rundll32 runs. Failures to
                    // start are only logged.
                    myProcess.WaitForExit(30000);
                    myProcess.Close();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Restores a printer's settings from a profile file with PrintUIEntry /Sr. It waits the
        /// same 30 seconds as Save_PrinterProfile and only logs errors.
        /// </summary>
        public void Load_PrinterProfile(string printerName, string settingFileName)
        {
            try
            {
                string commandLine = string.Format("printui.dll,PrintUIEntry /q /Sr /n \"{0}\" /a \"{1}\"", printerName, settingFileName);

                // Processオブジェクト
                using (Process myProcess = Process.Start("rundll32.exe", commandLine))
                {
                    myProcess.WaitForExit(30000);
                    myProcess.Close();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// プリンターの設定ダイアログを表示
        /// </summary>
        public int Show_PrinterDaialog(string printerName)
        {
            // Returns -1 when the dialog is already open or fails to start; otherwise it returns
            // the process exit code.
            int ret = -1;

            if (printDialogProcess != null)
            {
                Interaction.AppActivate(printDialogProcess.Id);
                return ret;
            }

            try
            {
                // /e opens the printing-preferences window of the named printer.
                string commandLine = string.Format("printui.dll,PrintUIEntry /e /n \"{0}\"", printerName);

                var myProc = new ProcessStartInfo("rundll32.exe", commandLine);
                myProc.WindowStyle = ProcessWindowStyle.Minimized;
                // Parents any start-up error dialog to this window.
                myProc.ErrorDialogParentHandle = (new WindowInteropHelper(this)).Handle;

                // Processオブジェクト
                using (Process myProcess = printDialogProcess = Process.Start(myProc))
                {
                    // Waits with no timeout on the calling thread, which is the UI thread when
                    // called from buttonPrinterSetting_Click.
                    printDialogProcess.WaitForExit();
                    ret = printDialogProcess.ExitCode;
                    printDialogProcess.CloseMainWindow();
                    printDialogProcess.Close();
                    printDialogProcess = null;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                printDialogProcess = null;
            }
            return ret;
        }

        /// <summary>
        /// Collects queue full names from the print server and sorts them. The default printer is
        /// returned when one exists, otherwise the first name, and "" when there are no printers.
        /// </summary>
        private void Enum_PrinterList(out string[] outPrinterList, out string defPrinter)
        {
            List<string> printerList = new List<string>();
            PrintServer ps = new System.Printing.PrintServer();
            PrintQueueCollection pqc = ps.GetPrintQueues();
            foreach (PrintQueue pq in pqc)
            {
                printerList.Add(pq.FullName);
            }
            printerList.Sort();
            outPrinterList = printerList.ToArray();

            if (outPrinterList.Count() == 0)
            {
                defPrinter = "";
                return;
            }

            // 既定のプリンタ
            PrintQueue dpq = new LocalPrintServer().DefaultPrintQueue;
            defPrinter = (dpq == null ? "" : dpq.FullName);
            defPrinter = (defPrinter == "" ? outPrinterList[0] : defPrinter);
        }

        /// <summary>
        /// Converts millimetres to 1/96-inch units: 25.4 mm becomes 96, and 10 mm about 37.8.
        /// </summary>
        private double printUnit(double mmValue)
        {
            return mmValue * 96.0 / 25.4;
        }

        /// <summary>
        /// Draws text wrapped to rc's width and clipped to its height, in the given colour and
        /// size, with weight and alignment taken from the format flags.
        /// </summary>
        public void DrawText(DrawingContext dc, string text, Rect rc, double size, Color color, DTFormat format)
        {
            // The size and brush given here are replaced by the Set calls below; the constructor
            // only needs some starting values.
            var ft = new FormattedText(
                text, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("SegoeUI"),
                30.0d, Brushes.Black);

            ft.MaxTextWidth = rc.Width;
            ft.MaxTextHeight = rc.Height;
            ft.SetForegroundBrush(new SolidColorBrush(color));
            ft.SetFontStyle(FontStyles.Normal);
            ft.SetFontSize(size);
            ft.SetFontWeight((format & DTFormat.Light) != 0 ? FontWeights.Light :
                             (format & DTFormat.Bold) != 0 ? FontWeights.Bold : FontWeights.Normal);
            ft.SetFontFamily("SegoeUI");
            ft.TextAlignment = (format & DTFormat.Center) != 0 ? TextAlignment.Center :
                               (format & DTFormat.Left) != 0 ? TextAlignment.Left :
                               (format & DTFormat.Right) != 0 ? TextAlignment.Right : TextAlignment.Left;

            // ここで高さを計算する（Measureが無いので）
            if ((format & DialogPrint.DTFormat.VCenter) != 0)
            {
                dc.DrawText(ft, new Point(rc.Left, rc.Top + rc.Height / 2 - ft.Height / 2));
                return;
            }
            if ((format & DialogPrint.DTFormat.Bottom) != 0)
            {
                dc.DrawText(ft, new Point(rc.Left, rc.Bottom - ft.Height));
                return;
            }
            dc.DrawText(ft, new Point(rc.Left, rc.Top));
        }

        /// <summary>
        /// Used only when printing. When only key regions are shown, it paints each key region from
        /// index 3 white with radius-8 corners, shrunk by inDD and shifted by the offset. This
        /// produces on paper the same gaps that the preview gets from its opacity mask. keyRect
        /// must already be converted to width/height and shifted.
        /// </summary>
        private void Draw_WhireSkip(DrawingContext dc, List<Rect> keyRect, double ofsX, double ofsY, double ouDD, double inDD)
        {
            if (!AppParam.PrintKeyboardImageAll)
            {
                Rect rc = new Rect(
                    printUnit(keyRect[2].X),
                    printUnit(keyRect[2].Y),
                    printUnit(keyRect[2].Width),
                    printUnit(keyRect[2].Height)
                );
                for (int i = 3; i < keyRect.Count; i++)
                {
                    rc = new Rect(
                        printUnit(keyRect[i].X),
                        printUnit(keyRect[i].Y),
                        printUnit(keyRect[i].Width),
                        printUnit(keyRect[i].Height)
                    );
                    rc.Offset(ofsX, ofsY);
                    rc.Inflate(-inDD, -inDD);
                    dc.DrawRoundedRectangle(new SolidColorBrush(Colors.White), null, rc, 8, 8);
                }
            }
        }

        /// <summary>
        /// Draws the template on dc for preview (forPreview true, using an opacity mask) or for
        /// printing (white key areas), in landscape or rotated 90° for portrait. It returns
        /// PrintOverSize when the template bounds in millimetres exceed the page size.
        /// </summary>
        private LibParam.AppError Draw_PrintImage(DrawingContext dc, double mmPw, double mmPh, PrintInfo pi, bool forPreview)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            // A copy is taken so that the conversions below do not change keyFull or keyTKLess.
            List<Rect> keyRect = new List<Rect>((tenkeyType == KeyboardEntryR3.R3_KeyboardTenkeyType.Full) ? keyFull : keyTKLess);
            double ofsX;
            double ofsY;
            {
                Rect rc = keyRect[0];

                // Shifts all rects so the template bounds start at 0,0; keyFull[0].X of -26.31
                // gives ofsX 26.31.
                ofsX = -rc.X;
                ofsY = -rc.Y;

                for (int i = 0; i < keyRect.Count; i++)
                {
                    // E.g. keyFull[3] (6.7, 21.02, 29.5, 43.82) becomes width 22.8 and height
                    // 22.8, then is shifted to (33.01, 49.26).
                    if (i >= 3)
                    {
                        // キー部分は(左,上,右,下)で定義しているため、幅と高さに変換する.
                        keyRect[i] = new Rect(
                            keyRect[i].X,
                            keyRect[i].Y,
                            keyRect[i].Width - keyRect[i].X,
                            keyRect[i].Height - keyRect[i].Y
                        );
                    }
                    keyRect[i] = new Rect(
                        keyRect[i].X + ofsX,
                        keyRect[i].Y + ofsY,
                        keyRect[i].Width,
                        keyRect[i].Height
                    );
                }
            }
            // Zoom is a bleed in millimetres added on every side of the panel; innerU is the
            // margin by which each key cut-out is shrunk.
            double zoom = spnPrintZoom.GetValue();
            double zoomU = printUnit(zoom);
            double innerU = printUnit(AppParam.PrintInner);
            double offsetX = printUnit(spnPrintOffsetX.GetValue());
            double offsetY = printUnit(spnPrintOffsetY.GetValue());

            // Imageの準備.
            string path = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            path += AppParam.APP_WORK_PATH;
            path += AppParam.KEY_WALLPAPER_FILE;
            BitmapSource image = null;
            // The wallpaper bitmap is loaded only when the wallpaper switch is on; otherwise image
            // stays null and only the panel colour is drawn.
            if (AppParam.KeyboardWallpaperSwitch)
            {
                ((MainWindow)Application.Current.MainWindow).Load_WallpaperImage(path, out image);
            }

            DrawingVisual drawVisualMask = new DrawingVisual();
            // The mask bitmap covers the panel plus the bleed on both sides, in pixels at 96 dpi.
            int renderPw = (int)Math.Round(printUnit(keyRect[1].Width + zoom * 2));
            int renderPh = (int)Math.Round(printUnit(keyRect[1].Height + zoom * 2));
            using (DrawingContext dcMask = drawVisualMask.RenderOpen())
            {
                // 大マスクの準備.
                {
                    // Moves the panel to the bitmap origin; the later zoomU offset puts the
                    // inflated rect's top-left exactly at 0,0.
                    double X = -printUnit(keyRect[1].X);
                    double Y = -printUnit(keyRect[1].Y);
                    Rect rc = new Rect(printUnit(keyRect[1].X), printUnit(keyRect[1].Y), printUnit(keyRect[1].Width), printUnit(keyRect[1].Height));
                    rc.Inflate(zoomU, zoomU);
                    rc.Offset(X, Y);
                    rc.Offset(zoomU, zoomU);
                    Geometry geometry = new RectangleGeometry(rc);

                    if (!AppParam.PrintKeyboardImageAll)
                    {
                        // Each key region is cut out of the panel, so in the preview the wallpaper
                        // shows only around the keys.
                        for (int i = 3; i < keyRect.Count; i++)
                        {
                            rc = new Rect(printUnit(keyRect[i].X), printUnit(keyRect[i].Y), printUnit(keyRect[i].Width), printUnit(keyRect[i].Height));
                            rc.Offset(X, Y);
                            rc.Inflate(-innerU, -innerU); // スキマを作る.
                            rc.Offset(zoomU, zoomU);
                            geometry = new CombinedGeometry(GeometryCombineMode.Exclude, geometry, new RectangleGeometry(rc, 8, 8));
                        }
                    }
                    // White marks the visible area; excluded key regions stay transparent in the
                    // mask bitmap.
                    dcMask.DrawGeometry(new SolidColorBrush(Colors.White), null, geometry);
                }
            }
            RenderTargetBitmap bmpMask = new RenderTargetBitmap(renderPw, renderPh, 96.0, 96.0, PixelFormats.Pbgra32);
            bmpMask.Clear();
            bmpMask.Render(drawVisualMask);

            // 描画.
            Color keyColor;
            SelviRen.KeyboardEntryR3 kerf = AppParam.Device as SelviRen.KeyboardEntryR3;
            // Maps the case colour to a WPF colour. BlueGray becomes Colors.Blue, and any other
            // value becomes Transparent.
            switch (kerf.keyboardCaseColor)
            {
                case KeyboardEntryR3.ColorsRF.Black:
                    keyColor = Colors.Black; break;
                case KeyboardEntryR3.ColorsRF.White:
                    keyColor = Colors.White; break;
                case KeyboardEntryR3.ColorsRF.Gray:
                    keyColor = Colors.Gray; break;
                case KeyboardEntryR3.ColorsRF.Ivory:
                    keyColor = Colors.Ivory; break;
                case KeyboardEntryR3.ColorsRF.Navy:
                    keyColor = Colors.Navy; break;
                case KeyboardEntryR3.ColorsRF.BlueGray:
                    keyColor = Colors.Blue; break;
                case KeyboardEntryR3.ColorsRF.Brown:
                    keyColor = Colors.Brown; break;
                default:
                    keyColor = Colors.Transparent; break;
            }
            // The case colour fills the panel only when wallpaper is on and the top panel type is
            // Image; otherwise the user's panel colour is used.
            SolidColorBrush keyBrush = new SolidColorBrush(
                (AppParam.KeyboardWallpaperSwitch && (AppParam.KeyboardTopPanel == LibParam.WapllPaperType.Image)) ? keyColor : AppParam.KeyboardPanelUserColor
            );

            double X2;
            double Y2;
            Rect rcPaper;

            X2 = 0;
            Y2 = 0;
            rcPaper = new Rect(X2, Y2, printUnit(keyRect[1].Width), printUnit(keyRect[1].Height));

            // Landscape: the panel is drawn at its template position plus the user offset, without
            // rotation.
            if (mmPw >= mmPh)
            {
                // 横向き.
                rcPaper.Offset(printUnit(keyRect[1].X), printUnit(keyRect[1].Y));
                rcPaper.Offset(offsetX, offsetY);

                if (forPreview)
                {
                    // プレビュー時はクリッピングを適用.
                    dc.PushOpacityMask(new ImageBrush(bmpMask));
                }

                // The bleed is added after positioning, so the rect grows equally on all sides
                // around the panel.
                rcPaper.Inflate(zoomU, zoomU);
                // 左下スキマありキートップおもて面 （No 2)
                dc.DrawRectangle(keyBrush, null, rcPaper);

                // 壁紙.
                if (AppParam.KeyboardWallpaperSwitch && (image != null))
                {
                    // A non-zero blur draws the wallpaper through RenderBlurred into the bleed
                    // rect; otherwise the image is stretched directly into it.
                    if (AppParam.KeyboardWallpaperBlur != 0)
                    {
                        dc.RenderBlurred(rcPaper.Width, rcPaper.Height, rcPaper, AppParam.KeyboardWallpaperBlur, (dcBlur) =>
                        {
                            dcBlur.DrawImage(image, new Rect(0, 0, rcPaper.Width, rcPaper.Height));
                        });
                    }
                    else
                    {
                        dc.DrawImage(image, rcPaper);
                    }
                }

                // Pop removes the opacity mask pushed above. When printing, the key regions are
                // painted white instead.
                if (forPreview)
                    dc.Pop();
                else
                    Draw_WhireSkip(dc, keyRect, offsetX, offsetY, zoomU, innerU);

                // 型紙のサイズより大きい時はエラー.
                ret = ((keyRect[0].Width > Math.Ceiling(mmPw)) || (keyRect[0].Height > Math.Ceiling(mmPh))) ? LibParam.AppError.PrintOverSize : LibParam.AppError.NoError;
            }
            else
            {
                // 壁紙を90度回転
                rcPaper.Offset(printUnit(keyRect[0].Height - keyRect[1].Bottom), printUnit(keyRect[1].X));
                rcPaper.Offset(printUnit(keyRect[1].Height), 0);
                rcPaper.Offset(offsetX, offsetY);

                // All drawing until the final Pop happens in rotated coordinates. The mask is
                // therefore pushed inside the rotation and rotates with the panel.
                dc.PushTransform(new RotateTransform(90, rcPaper.Left, rcPaper.Top));

                rcPaper.Inflate(zoomU, zoomU);

                if (forPreview)
                {
                    // プレビュー時はクリッピングを適用.
                    dc.PushOpacityMask(new ImageBrush(bmpMask));
                }

                // 左下スキマありキートップおもて面 （No 2)
                dc.DrawRectangle(keyBrush, null, rcPaper);

                // Makes Draw_WhireSkip's key coordinates, which are relative to the shifted
                // template, line up with the rotated panel. Panel left L1 maps to L1 − L1 + (H0 −
                // B1) + H1, the rect's left before the bleed, and panel top maps to X1.
                offsetX += printUnit(-keyRect[1].Left + ((keyRect[0].Height - keyRect[1].Bottom)) + keyRect[1].Height);
                offsetY += printUnit(-keyRect[1].Top + (keyRect[1].X));
                // 壁紙.
                if (AppParam.KeyboardWallpaperSwitch && (image != null))
                {
                    if (AppParam.KeyboardWallpaperBlur != 0)
                    {
                        dc.RenderBlurred(rcPaper.Width, rcPaper.Height, rcPaper, AppParam.KeyboardWallpaperBlur, (dcBlur) =>
                        {
                            dcBlur.DrawImage(image, new Rect(0, 0, rcPaper.Width, rcPaper.Height));
                        });
                    }
                    else
                    {
                        dc.DrawImage(image, rcPaper);
                    }
                }

                if (forPreview)
                    dc.Pop();
                else
                    Draw_WhireSkip(dc, keyRect, offsetX, offsetY, zoomU, innerU);

                // Pops the rotation pushed above, after the mask (preview only) has been popped.
                dc.Pop();
                rcPaper.Inflate(-zoomU, -zoomU);
                // 型紙のサイズより大きい時はエラー.
                ret = ((keyRect[0].Width > Math.Ceiling(mmPh)) || (keyRect[0].Height > Math.Ceiling(mmPw))) ? LibParam.AppError.PrintOverSize : LibParam.AppError.NoError;
            }
            return ret;
        }

        /// <summary>
        /// PRNボタンを押下
        /// </summary>
        private void buttonPrinterSetting_Click(object sender, RoutedEventArgs e)
        {
            // Shows the mask at once. The 100 ms delay on a pool thread lets the dispatcher
            // display it before the UI thread blocks in Show_PrinterDaialog. The profile is saved
            // after the preferences window closes, and then the preview and the settings check are
            // refreshed.
            string printerName = cmbPrinterList.SelectedItem as string;
            string profPath = Get_PrinterProfilePath(printerName);
            this.grid_dialog_mask.Visibility = System.Windows.Visibility.Visible;

            Task.Run(async () =>
            {
                await Task.Delay(100);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Show_PrinterDaialog(printerName);
                    Save_PrinterProfile(printerName, profPath);

                    Store_AppSettings();

                    Update_previewImage();
                    Check_PrinterSettings();
                    this.grid_dialog_mask.Visibility = System.Windows.Visibility.Collapsed;
                });
            });
        }

        /// <summary>
        /// Applies the stored profile of the newly selected printer, if any, before rendering the
        /// preview and checking the ticket. This way the page size and orientation come from that
        /// printer's restored settings.
        /// </summary>
        private void cmbPrinterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string printerName = cmbPrinterList.SelectedItem as string;
            string profPath = Get_PrinterProfilePath(printerName);
            if (File.Exists(profPath))
            {
                Load_PrinterProfile(printerName, profPath);
            }
            Update_previewImage();
            Check_PrinterSettings();
        }

        /// <summary>
        /// Spinner changes are debounced through the preview thread instead of redrawing on every
        /// step.
        /// </summary>
        public void ChangedHandler(Object sender, EventArgs e)
        {
            Update_PreviewDelay();
        }

        /// <summary>
        /// The checkbox writes straight to AppParam because Draw_PrintImage and Draw_WhireSkip read
        /// the flag from there, then redraws at once.
        /// </summary>
        private void chkWhiteSkip_Click(object sender, RoutedEventArgs e)
        {
            AppParam.PrintKeyboardImageAll = chkPrintImageAll.IsChecked.Value;
            Update_previewImage();
        }

        /// <summary>
        /// Imageを保存する
        /// </summary>
        private LibParam.AppError SaveImage(string savePath, BitmapSource image)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;
            FileStream fs = null;
            try
            {
                fs = new FileStream(savePath, FileMode.Create);

                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(image));
                pngEncoder.Save(fs);
            }
            catch (Exception)
            {
                ret = LibParam.AppError.FileWrite;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return ret;
        }

        /// <summary>
        /// Renders the whole page at 96 dpi on a white background with the preview drawing into
        /// previewImage. The source becomes null when there are no printers. The previous cursor is
        /// restored even if rendering throws.
        /// </summary>
        private void Update_previewImage()
        {
            BitmapSource image = null;
            Cursor csr = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (cmbPrinterList.Items.Count > 0)
                {
                    PrintInfo pi = new PrintInfo(cmbPrinterList.SelectedItem as string);
                    // The page rect uses PrintInfo's millimetre sizes, already swapped for
                    // landscape, so the preview matches the orientation Draw_PrintImage chooses.
                    Rect pageSize = new Rect(0, 0, printUnit(pi.mmPw), printUnit(pi.mmPh));
                    DrawingVisual drawing = new DrawingVisual();
                    using (DrawingContext dc = drawing.RenderOpen())
                    {
                        dc.DrawRectangle(new SolidColorBrush(Colors.White), null, pageSize);

                        Draw_PrintImage(dc, pi.mmPw, pi.mmPh, pi, true);
                    }
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Round(pageSize.Width), (int)Math.Round(pageSize.Height), 96.0, 96.0, PixelFormats.Pbgra32);
                    bmp.Clear();
                    bmp.Render(drawing);
                    image = bmp;
                }
            }
            finally
            {
                this.previewImage.Source = image;
                Mouse.OverrideCursor = csr;
            }
        }

        /// <summary>
        /// All exceptions, including those from the printer, map to LoadImageError and show
        /// PrintPrinterError. A declined oversize prompt returns CanceldByUser without a message.
        /// </summary>
        public LibParam.AppError Print_WallPaperImage()
        {
            LibParam.AppError ret = LibParam.AppError.NoError;
            Cursor csr = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Exceptions from reading the printer are caught below like every other failure.
                PrintInfo pi = new PrintInfo(cmbPrinterList.SelectedItem as string);
                DrawingVisual drawVisual = new DrawingVisual();
                using (DrawingContext dc = drawVisual.RenderOpen())
                {
                    ret = Draw_PrintImage(dc, pi.mmPw, pi.mmPh, pi, false);

                    if (ret != LibParam.AppError.NoError)
                    {
                        // 型紙が用紙に収まらない場合は、そのまま印刷するかを確認する
                        Mouse.OverrideCursor = Cursors.Arrow;
                        // OK prints the oversized template anyway; Cancel turns the result into
                        // CanceldByUser.
                        if (AppUtil2.MessageBox(this, Properties.Resources.PrintPageOverSize, DialogMessageBox.ResultType.OkCancel))
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            ret = LibParam.AppError.NoError;
                        }
                        else
                        {
                            ret = LibParam.AppError.CanceldByUser;
                        }
                    }
                }
                // 印刷.
                if (ret == LibParam.AppError.NoError)
                {
                    // Sends the visual as an XPS document to the queue with the ticket PrintInfo
                    // read.
                    PrintQueue.CreateXpsDocumentWriter(pi.queue).Write(drawVisual, pi.ticket);
                }
            }
            catch (Exception)
            {
                ret = LibParam.AppError.LoadImageError;
            }
            finally
            {
                Mouse.OverrideCursor = csr;
            }
            // Only real failures show the printer error; success and a user cancel are silent.
            switch (ret)
            {
                case LibParam.AppError.NoError:
                case LibParam.AppError.CanceldByUser:
                    break;

                default:
                    AppUtil2.MessageBox(this, Properties.Resources.PrintPrinterError);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// プレビュー更新要求.
        /// </summary>
        private void Update_PreviewDelay()
        {
            // 遅延.
            lastUpdate = (ulong)Environment.TickCount;
        }

        /// <summary>
        /// プレビュー更新スレッド.
        /// </summary>
        private void Update_DelayPreviewThread()
        {
            while (enablePreviewThread)
            {
                if ((ulong)(Environment.TickCount - (long)updateDelay) >= lastUpdate)
                {
                    // MaxValue makes the condition false until Update_PreviewDelay stores a new
                    // tick, so each request causes one render.
                    lastUpdate = UInt64.MaxValue;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Update_previewImage();
                    }));
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

        }
    }
}
