/*
 * Describes a keyboard model loaded from a profile archive: string fields hold settings and the
 * entry names of its images, and KeytopList lists its keys. Both methods fetch images by filling a
 * dictionary keyed by entry name with empty BitmapImage values, passing it with ProfilePath to
 * ZipUtil.Load, and then reading the values back out of the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace SelviRen
{
    public class KeyboardProfile : DeviceProfile
    {
        public class KeytopEntry
        {
            public LibParam.KeytopEntryType Type;
            public String Name;
            public String VKCode;
            public int Code;
            public int Group;
            public String Keytop;
            public String KeyFrame;
            public string LedFrame;
        }

        public String KeyboardType;
        public String Offset;
        public String KeyboardLayout;
        public String KeycapsNumbers;
        public String KeyboardImage;
        public String KeytopImage;
        public String KeyboardBodyImage;
        public String APC;
        public String RGBLED;
        public String IndicatorLedSettings;
        public String CropFrameStyle;
        public String LedRainbowLoopTiming;
        public String LedShootingStarLoopTiming;
        public KeytopEntry[] KeytopList;

        /// <summary>
        /// Returns the KeyboardImage entry, or null when loading fails; the name must be non-null,
        /// as a null dictionary key throws.
        /// </summary>
        public override BitmapImage GetDeviceThumbImage()
        {
            BitmapImage thumb = null;
            var imageList = new Dictionary<string, object>();
            imageList[this.KeyboardImage] = new BitmapImage();
            var err = ZipUtil.Load(this.ProfilePath, imageList);
            if (err == LibParam.AppError.NoError)
            {
                thumb = (BitmapImage)imageList[this.KeyboardImage];
            }

            return thumb;
        }

        /// <summary>
        /// Loads three entries in one call and returns the body and keytop images; KeyboardImage is
        /// requested too, and BadParam is returned if any of the three comes back null. Both
        /// outputs stay null unless Load succeeds. Equal names share one dictionary key, so such an
        /// entry is loaded once.
        /// </summary>
        public LibParam.AppError GetKeyboardImage(out BitmapImage keyBody, out BitmapImage keyButton)
        {
            LibParam.AppError err = LibParam.AppError.NoError;
            keyBody = null;
            keyButton = null;

            var imageList = new Dictionary<string, object>();
            imageList[this.KeyboardBodyImage] = new BitmapImage();
            imageList[this.KeytopImage] = new BitmapImage();
            imageList[this.KeyboardImage] = new BitmapImage();
            err = ZipUtil.Load(this.ProfilePath, imageList);
            if (err == LibParam.AppError.NoError)
            {
                keyBody = (BitmapImage)imageList[this.KeyboardBodyImage];
                keyButton = (BitmapImage)imageList[this.KeytopImage];
                if( ! ((keyBody != null) && (keyButton != null) && imageList[this.KeyboardImage] != null))
                {
                    err = LibParam.AppError.BadParam;
                }
            }

            return err;
        }
    }
}
