using System;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

//Contents to be shown here while using the program (standardized value setting document)
using VELMEVIK;

namespace SelviRen
	{
	//Font distortion
	public class DefaultProfile
		{
		public string[] LocalizeList;
		public string[] StanderdColor;

		/// <summary>
		/// Loads the language list and the standard colours from the Profile folder next to the
		/// application.
		/// </summary>
		public static LibParam.AppError Load()
			{
			LibParam.AppError err = LibParam.AppError.NoError;
			DefaultProfile profileFile = null;
			string filePath = LibUtil.GetApplicationFolderPath() + "Profile\\" + AppParam.APP_DEFALUT_INI;
			err = LibUtil.LoadProfile<DefaultProfile>(filePath, out profileFile);
			if (err == LibParam.AppError.NoError)
				{
				AppParam.LocalizeList = profileFile.LocalizeList;
				// Each colour string goes into the matching slot of AppParam.StanderdColor. That
				// array has to be at least as long as the list in the file.
				for (int i = 0; i < profileFile.StanderdColor.Count(); i++)
					{
					AppParam.StanderdColor[i] = LibUtil.StrToColor(profileFile.StanderdColor[i]);
					}
				}
			return err;
			}
		}


	/// <summary>
	/// Fields shared by the XML profiles for each device; the XmlIgnore fields are set at run time
	/// and are never saved.
	/// </summary>
	public abstract class DeviceProfile
		{
		//Device type
		public string Type;
		//Client indication
		public string Name;
		//Profile Expansion
		public string ProfileExt;
		//Profile version
		public string ProfileVersion;
		//Profile notation
		[XmlIgnore]
		public double dProfileVersion = 0.0;
		//Profile path
		[XmlIgnore]
		public string ProfilePath = null;

		//Vendor identification
		public string VendorID = null;
		//Product identification
		public string ProductID = null;
		//Interface identification
		public string InterfaceID = null;

		//Device model number
		public string ModelNumber = null;
		//Multi device model
		public bool MultiDeviceModel = false;

		//Device summary acquisition
		public virtual BitmapImage GetDeviceThumbImage()
			{
			return null;
			}
		}
	}
