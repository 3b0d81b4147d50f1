/*
 * Keeps the language, theme and user name shared with the launcher, and reads them through XmlUtil
 * from the XML stream of a profile archive.
 */
using System;
using System.IO;

namespace SelviRen
{
    /// <summary>
    /// Common.ini: the settings this program shares with the launcher.
    /// </summary>
    public class CommonProfile : IProfileBase
    {
        public LibParam.AppLanguage Language;

        public LibParam.AppTheme Theme;

        // URI-escaped
        public string UserName = "";

        public LibParam.AppError Read( ref IProfileBase ProfileObject, Stream memoryStream )
        {
            // A ProfileObject of another type gives null here instead of throwing.
            CommonProfile profile = ProfileObject as CommonProfile;
            LibParam.AppError e = XmlUtil.ReadXmlAs<CommonProfile>( ref profile, memoryStream );
            if( e == LibParam.AppError.NoError )
            {
                ProfileObject = profile;
            }
            return e;
        }
    }
}
