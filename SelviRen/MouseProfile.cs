/*
 * Describes a mouse model loaded from a profile archive: the main image name, per-button layout
 * entries and the image names used on each settings tab. Images are fetched by putting each entry
 * name into a dictionary with an empty BitmapImage value, letting ZipUtil.Load with ProfilePath
 * fill it, and reading the values back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace SelviRen
{
    public class MouseProfile : DeviceProfile
    {
        /// <summary>
        /// Per-button layout data: Code identifies the button and Data holds its byte assignment,
        /// while Margin and Align are kept as strings.
        /// </summary>
        public class ButtonEntry
        {
            public String Name;
            public Byte Code;
            public String Margin;
            public String Align;
            public Byte Data;
        }

        /// <summary>
        /// Archive entry names of tab images; the LED names come in off, plain, Indi and Logo
        /// groups across seven colours, and the sensor tab has LoDLow and LoDHigh variants.
        /// </summary>
        public class TabBodyImagePaths
        {
            public String ButtonTab;
            public String LedTabOff;
            public String LedTabBlue;
            public String LedTabCyan;
            public String LedTabGreen;
            public String LedTabPurple;
            public String LedTabRed;
            public String LedTabWhite;
            public String LedTabYellow;
            public String LedTabIndiBlue;
            public String LedTabIndiCyan;
            public String LedTabIndiGreen;
            public String LedTabIndiPurple;
            public String LedTabIndiRed;
            public String LedTabIndiWhite;
            public String LedTabIndiYellow;
            public String LedTabLogoBlue;
            public String LedTabLogoCyan;
            public String LedTabLogoGreen;
            public String LedTabLogoPurple;
            public String LedTabLogoRed;
            public String LedTabLogoWhite;
            public String LedTabLogoYellow;
            public String SensorTabLoDLow;
            public String SensorTabLoDHigh;
            public String SettingTab;
        }

        public String MouseImage;
        public TabBodyImagePaths TabBodyImages;
        public ButtonEntry[] ButtonList;

        /// <summary>
        /// Returns the MouseImage entry, or null when loading fails.
        /// </summary>
        public override BitmapImage GetDeviceThumbImage()
        {
            BitmapImage thumb = null;
            var imageList = new Dictionary<string, object>();
            imageList[this.MouseImage] = new BitmapImage();
            var err = ZipUtil.Load(this.ProfilePath, imageList);
            if (err == LibParam.AppError.NoError)
            {
                thumb = (BitmapImage)imageList[this.MouseImage];
            }

            return thumb;
        }

        /// <summary>
        /// Requests all 26 tab images in one Load call and, on success, returns each loaded
        /// BitmapImage keyed by its entry name. Equal names share one key and one result entry, and
        /// every name must be non-null because a null dictionary key throws. On a Load error
        /// tabImages is returned empty.
        /// </summary>
        public LibParam.AppError LoadMouseTabImages(out Dictionary<string, BitmapImage> tabImages)
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            tabImages = new Dictionary<string, BitmapImage>();

            var imageList = new Dictionary<string, object>();
            imageList[this.TabBodyImages.ButtonTab] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabOff] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabBlue] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabCyan] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabGreen] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabPurple] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabRed] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabWhite] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabYellow] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiBlue] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiCyan] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiGreen] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiPurple] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiRed] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiWhite] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabIndiYellow] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoBlue] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoCyan] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoGreen] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoPurple] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoRed] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoWhite] = new BitmapImage();
            imageList[this.TabBodyImages.LedTabLogoYellow] = new BitmapImage();
            imageList[this.TabBodyImages.SensorTabLoDLow] = new BitmapImage();
            imageList[this.TabBodyImages.SensorTabLoDHigh] = new BitmapImage();
            imageList[this.TabBodyImages.SettingTab] = new BitmapImage();
            err = ZipUtil.Load(this.ProfilePath, imageList);
            if (err == LibParam.AppError.NoError)
            {
                // Only values that are BitmapImage instances are copied, so an entry whose value
                // is no longer a BitmapImage is left out of tabImages.
                foreach (var item in imageList) {
                    if (item.Value is BitmapImage)
                    {
                        tabImages[item.Key] = (BitmapImage)item.Value;
                        if (tabImages[item.Key] == null || imageList[item.Key] == null)
                        {
                            err = LibParam.AppError.BadParam;
                            break;
                        }
                    }
                }
            }

            return err;
        }
    }
}
