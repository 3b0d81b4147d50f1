/*
 * Device description that extends ObrarixDevice and implements IDeviceEntry, holding model name,
 * profile extension, model number and firmware version strings. GetDeviceInfo fills the model
 * number and both firmware fields through RdGetDeviceInfo. Close, LoadDeviceParam, LoadProfile and
 * Open return NoError, IsEnable returns false, and hidPath reads as an empty string and ignores
 * assignment.
 */
using System.Windows;

namespace SelviRen
{
    public class DeviceEntry : ObrarixDevice, IDeviceEntry
    {
        /// <summary>
        /// Public backing fields; GetDeviceInfo writes three of them directly as out arguments,
        /// bypassing the null checks in the property setters.
        /// </summary>
        public string _ModelName;
        public string _ProfileExt;
        public string _ModelNumber;
        public string _FirmwareVersion;
        public string _FirmwareVersionCompare;

        public string hidPath
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public LibParam.AppError Close()
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            return result;
        }

        public LibParam.AppError LoadDeviceParam()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            return result;
        }

        public bool IsEnable()
        {
            bool result = false;

            return result;
        }

        public LibParam.AppError GetDeviceInfo(string path)
        {
            // On any normal return the three out arguments have overwritten _ModelNumber,
            // _FirmwareVersion and _FirmwareVersionCompare, whatever error code comes back.
            LibParam.AppError result = RdGetDeviceInfo(path, out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);

            return result;
        }

        public LibParam.AppError LoadProfile(string path)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            return result;
        }

        public LibParam.AppError Open(string path)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            
            return result;
        }

        /// <summary>
        /// Each string property returns its field, or null when unset, and its setter ignores null,
        /// so a value can be replaced through the property but never cleared.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                if (_ModelNumber != null)
                {
                    return _ModelNumber;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _ModelNumber = value;
                }
            }
        }

        public string FirmwareVersion
        {
            get
            {
                if (_FirmwareVersion != null)
                {
                    return _FirmwareVersion;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _FirmwareVersion = value;
                }
            }
        }

        public string FirmwareVersionCompare
        {
            get
            {
                if (_FirmwareVersionCompare != null)
                {
                    return _FirmwareVersionCompare;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _FirmwareVersionCompare = value;
                }
            }
        }

        public string ProfileExt
        {
            get
            {
                if (_ProfileExt != null)
                {
                    return _ProfileExt;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _ProfileExt = value;
                }
            }
        }

        public string ModelName
        {
            get
            {
                if (_ModelName != null)
                {
                    return _ModelName;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _ModelName = value;
                }
            }
        }
    }
}
