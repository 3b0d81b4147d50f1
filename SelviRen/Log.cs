/*
 * A static logger whose every public write runs through LogTime and then OutputWriteLine. LogTime
 * adds a timestamp, and OutputWriteLine writes to Console only after Init has turned logging on.
 * Init tries to redirect Console output into a log file and then writes a header of application,
 * OS and hardware facts. Exit disposes the file writer. Until Init runs, every log call is
 * silently dropped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace SelviRen
	{
	class Log
		{
		/// <summary>
		/// Stays false until Init, so lines logged before Init are discarded.
		/// </summary>
		private static bool logEnable = false;				//LOG flag
		/// <summary>
		/// Null when no log file was opened. LogTime checks it to mark lines that did not go to the
		/// file.
		/// </summary>
		private static StreamWriter sw = null;
		/// <summary>
		/// Set to the current time by LogTimerStart and back to the zero DateTime by LogTimerStop.
		/// </summary>
		private static DateTime	m_pushTime = new DateTime();

		public static void Init()
			{
			// The log goes to _GalvaVo.log in the user's temp folder and is overwritten at each
			// start; Console output is redirected there through a synchronized writer so several
			// threads can log.
			logEnable = true;
            if ( logEnable )
                { 
                // If the writer cannot be created, the error is swallowed: sw stays null, Console
                // keeps its previous output, and logging still goes on there because logEnable is
                // already true.
                try {
                    string		logFilePath = LibUtil.PathAddBackslash(System.IO.Path.GetTempPath());
                    logFilePath += "_GalvaVo.log";
                    sw = new StreamWriter(logFilePath);
                    // AutoFlush pushes each line to disk at once, so the file holds everything
                    // written before an abrupt exit.
                    sw.AutoFlush = true;
                    TextWriter tw = TextWriter.Synchronized(sw);
                    Console.SetOut(tw);
                    }
                catch
                    {

                    }
                }
			// The header is written after the redirection, so it opens the new log file.
			ApplicationInfoLog();
			}

        /// <summary>
        /// Disposes the writer opened by Init and does nothing when no writer was opened.
        /// </summary>
        public static void Exit()
            {
            if ( sw != null )
                {
                sw.Dispose();
                }
            }

		/// <summary>
		/// Every log method funnels its output through here, and nothing is written while logEnable
		/// is false.
		/// </summary>
		private static void OutputWriteLine(string str)
			{
			if (logEnable)
				{
				Console.WriteLine(str);
				}
			}

		//Add line indication
		public static void NextLine()
			{
			// Writes an empty line with no timestamp, used as a separator.
			OutputWriteLine("");
			}

		/// <summary>
		/// Logs one timestamped line through LogTime.
		/// </summary>
		public static void WriteLine(string str)
			{
			LogTime(str);
			}

		public static void WriteLine(Exception ex, string title)
			{
			// Nothing is logged for a null exception. Otherwise the line reads as the title, " : "
			// and the exception message, e.g. title "Load" gives "Load : " followed by the
			// message.
			if (ex != null && ex.Message != null)
				{
				LogTime(title + " : " + ex.Message);
				}
			}


		//Response timer
		public static void LogTimerStart()
			{
			// Stores the current time as a start point for response timing.
			m_pushTime = System.DateTime.Now;
			}
		public static void LogTimerStop()
			{
			m_pushTime = new DateTime();
			}

		//Time log
		private static void LogTime(string str)
			{
			DateTime d = new DateTime();
			string strTime = "";
			//Time mensuration
			if (d.Ticks != 0)
				{
				long actime = (System.DateTime.Now.Ticks - d.Ticks) / TimeSpan.TicksPerMillisecond;
				strTime = string.Format(" ({0}.{1:D3})", actime / 1000, actime % 1000);
				LogTimerStart();
				}

            // Lines written while no log file is open start with "  --> ", which sets them apart
            // from lines that went into the file.
            string unsynchroChar = (sw == null ? "  --> " : "");
            // Each line is the local time down to milliseconds in year/month/day
            // hour:minute:second.fff form, then " : " and the message.
            OutputWriteLine(unsynchroChar + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " : " + str + strTime);
			}

		/// <summary>
		/// Writes a framed block of facts taken from the executing and entry assemblies,
		/// Environment and several keys under HKEY_LOCAL_MACHINE, one labelled line per fact.
		/// </summary>
		public static void ApplicationInfoLog()
			{
			FileVersionInfo	appInfo			= FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			Assembly		entryAssembly	= Assembly.GetEntryAssembly();

            string systemRoot;
            string InstallRoot;
            string ProductName;
            string CurrentVersion;
            string CurrentBuild;
            string CurrentBuildNumber;
            string CSDVersion;
            string CSDBuildNumber;
            string SystemRootPath;
            string ProcessorNameString;
            string Identifier;
            string SystemManufacturer;
            string SystemProductName;

            systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\.NETFramework");
            InstallRoot = (string)registryKey.GetValue("InstallRoot");
            registryKey.Close();
            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Microsoft\\\\Windows NT\\\\CurrentVersion");
            ProductName = (string)registryKey.GetValue("ProductName");
            CurrentVersion = (string)registryKey.GetValue("CurrentVersion");
            CurrentBuild = (string)registryKey.GetValue("CurrentBuild");
            CurrentBuildNumber = (string)registryKey.GetValue("CurrentBuildNumber");
            CSDVersion = (string)registryKey.GetValue("CSDVersion");
            CSDBuildNumber = (string)registryKey.GetValue("CSDBuildNumber");
            SystemRootPath = (string)registryKey.GetValue("SystemRoot");
            registryKey.Close();
            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\\\DESCRIPTION\\\\System\\\\CentralProcessor\\\\0");
            ProcessorNameString = (string)registryKey.GetValue("ProcessorNameString");
            Identifier = (string)registryKey.GetValue("Identifier");
            registryKey.Close();
            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\\\CurrentControlSet\\\\Control\\\\SystemInformation");
            SystemManufacturer = (string)registryKey.GetValue("SystemManufacturer");
            SystemProductName = (string)registryKey.GetValue("SystemProductName");
            registryKey.Close();

            // Values missing from the registry come back null. They are turned into empty strings
            // so the format calls print blanks and the Equals checks below work.
            systemRoot = systemRoot == null ? "" : systemRoot;
            InstallRoot = InstallRoot == null ? "" : InstallRoot;
            ProductName = ProductName == null ? "" : ProductName;
            CurrentVersion = CurrentVersion == null ? "" : CurrentVersion;
            CurrentBuild = CurrentBuild == null ? "" : CurrentBuild;
            CurrentBuildNumber = CurrentBuildNumber == null ? "" : CurrentBuildNumber;
            CSDVersion = CSDVersion == null ? "" : CSDVersion;
            CSDBuildNumber = CSDBuildNumber == null ? "" : CSDBuildNumber;
            SystemRootPath = SystemRootPath == null ? "" : SystemRootPath;
            ProcessorNameString = ProcessorNameString == null ? "" : ProcessorNameString;
            Identifier = Identifier == null ? "" : Identifier;
            SystemManufacturer = SystemManufacturer == null ? "" : SystemManufacturer;
            SystemProductName = SystemProductName == null ? "" : SystemProductName;


			WriteLine("================================ ");
			// {0,-20} left-aligns each label in a 20-character column so that all values line up.
			WriteLine(string.Format("{0,-20}: {1}", "Date/Time", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm (ddd)")));
			WriteLine(string.Format("{0,-20}: {1}", "App Version", appInfo.FileVersion));
			// Shows the entry assembly's path and whether the process runs as a 64-bit or a 32-bit
			// app.
			WriteLine(string.Format("{0,-20}: {1}({2}bit App)", "App Path", entryAssembly.Location, (System.Environment.Is64BitProcess ? "64" : "32")));
			//NOTE: SystemRoot on Product installation
			WriteLine(string.Format("{0,-20}: {1}", "System Root", systemRoot));
			WriteLine(string.Format("{0,-20}: {1}({2})", "PC User", System.Environment.UserName, System.Environment.MachineName));
			WriteLine(string.Format("{0,-20}: {1}", ".NET Framework Path", InstallRoot));
            WriteLine(string.Format("{0,-20}: {1}", "OS Name", ProductName));
			WriteLine(string.Format("{0,-20}: {1}.{2} (Build {3})", "OS Version", CurrentVersion, CurrentBuild, CurrentBuildNumber));
            // With no CSDVersion in the registry, the service pack text comes from
            // Environment.OSVersion. Otherwise the registry version is shown with its build
            // number, or "n/a" when that is empty.
            if ( CSDVersion.Equals("") )
                {
			    WriteLine(string.Format("{0,-20}: {1}", "Service Pack", System.Environment.OSVersion.ServicePack));
                }
            else
                {
                WriteLine(string.Format("{0,-20}: {1}, {2}", "Service Pack", CSDVersion, CSDBuildNumber.Equals("") ? "n/a" : CSDBuildNumber));
                }
            WriteLine(string.Format("{0,-20}: {1} {2}", "Processor", ProcessorNameString, Identifier));
            WriteLine(string.Format("{0,-20}: {1} {2}", "System", SystemManufacturer, SystemProductName));
			WriteLine("================================ ");
			// A blank line separates the header from the log lines that follow.
			NextLine();
			}

		}
	}
