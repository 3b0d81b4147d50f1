using System.IO;

namespace SelviRen
{
    /// <summary>
    /// A profile that reads itself from the XML entry of a profile archive (ZipUtil.Load).
    /// </summary>
    public interface IProfileBase
    {
        /// <summary>
        /// ProfileObject is replaced by the profile read only when the read succeeds.
        /// </summary>
        LibParam.AppError Read(ref IProfileBase ProfileObject, Stream memoryStream);
    }
}
