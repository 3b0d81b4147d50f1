using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using SelviRen;
using VELMEVIK;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Profile archives (ZipUtil with its index.xml, XmlUtil) through LibUtil.SaveProfile, the way
	/// the program writes Common.ini and user profiles. ZipUtil.Load, and so LibUtil.LoadProfile,
	/// mentions BitmapImage and can't be compiled under Mono: the tests check the index that its
	/// CRC check compares against, and read entries back through IProfileBase.Read as Load does.
	/// </summary>
	public class ProfileFileTests
	{
		[Fact]
		public void SaveAppendReplaceAndContains()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string path = Path.Combine(dir, "user.prf");
				var first = new CommonProfile { Language = LibParam.AppLanguage.JAPANESE, Theme = LibParam.AppTheme.Light, UserName = "first" };
				var second = new CommonProfile { UserName = "second" };
				// A new file is made by ZipUtil.Save; the next two go through ZipUtil.Append, the
				// second of them replacing an entry.
				Assert.Equal(LibParam.AppError.NoError, LibUtil.SaveProfile(path, ref first, "profile.R3.xml"));
				Assert.Equal(LibParam.AppError.NoError, LibUtil.SaveProfile(path, ref second, "profile.R4.xml"));
				first.UserName = "changed";
				Assert.Equal(LibParam.AppError.NoError, LibUtil.SaveProfile(path, ref first, "profile.R3.xml"));

				using (ZipArchive za = ZipFile.OpenRead(path))
				{
					Assert.Equal(new[] { "index.xml", "profile.R3.xml", "profile.R4.xml" }, za.Entries.Select(e => e.Name).OrderBy(n => n));
					AssertIndexMatches(za);
					CommonProfile read = ReadEntry(za, "profile.R3.xml");
					Assert.Equal("changed", read.UserName);
					Assert.Equal(LibParam.AppLanguage.JAPANESE, read.Language);
					Assert.Equal(LibParam.AppTheme.Light, read.Theme);
					Assert.Equal("second", ReadEntry(za, "profile.R4.xml").UserName);
				}

				Assert.True(UserProfileR3.Contains(path, "R4"));
				Assert.False(UserProfileR3.Contains(path, "X1"));
				Assert.False(UserProfileR3.Contains(Path.Combine(dir, "none.prf"), "R3"));

				// A folder that isn't there: a write error, and no temporary file left behind.
				Assert.Equal(LibParam.AppError.FileWrite, LibUtil.SaveProfile(Path.Combine(dir, "missing", "user.prf"), ref first));
				Assert.Equal(new[] { path }, Directory.GetFiles(dir));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// The R3 profile shipped for the stand-in's model R3HA21 (KeyboardEnumurator.Get_R3ProfilePath
		/// gives Profile\R30A.r3k) must pass ZipUtil.Load's index check for KeyboardEntryR3.LoadProfile.
		/// </summary>
		[Fact]
		public void ShippedR3ProfilePassesTheIndexCheck()
		{
			using (ZipArchive za = ZipFile.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profile", "R30A.r3k")))
			{
				Assert.NotNull(za.GetEntry("profile.xml"));
				AssertIndexMatches(za);
			}
		}

		/// <summary>
		/// KeyboardEnumurator, which can't load under Mono, lists profiles from a ProgramData folder
		/// that is often missing, and reads "V_1_2_0" as 1002.0 whatever the user's culture.
		/// </summary>
		[Fact]
		public void ProfileListRulesHoldForAMissingFolderAndAnyCulture()
		{
			Assert.Empty(LibUtil.GetFiles(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));

			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(1002.0, LibUtil.DoubleParse(string.Format("{0}{1:D3}.{2}", 1, 2, 0)));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// What ZipUtil.Load checks: one index entry for each data entry, signed with the CRC of its
		/// content.
		/// </summary>
		static void AssertIndexMatches(ZipArchive za)
		{
			FileIndex index;
			using (Stream s = za.GetEntry("index.xml").Open())
			{
				index = (FileIndex)new XmlSerializer(typeof(FileIndex)).Deserialize(s);
			}
			var entries = za.Entries.Where(e => e.Name != "index.xml").ToList();
			Assert.Equal(entries.Select(e => e.Name).OrderBy(n => n), index.List.Select(e => e.Name).OrderBy(n => n));
			foreach (ZipArchiveEntry entry in entries)
			{
				var content = new MemoryStream();
				using (Stream s = entry.Open())
				{
					s.CopyTo(content);
				}
				Assert.True(content.Length > 0);
				Assert.Equal(string.Format("{0:X4}", LibUtil.calc_crc(content)), index.List.Single(e => e.Name == entry.Name).Sign);
			}
		}

		static CommonProfile ReadEntry(ZipArchive za, string name)
		{
			IProfileBase profile = new CommonProfile();
			Assert.Equal(LibParam.AppError.NoError, profile.Read(ref profile, za.GetEntry(name).Open()));
			return (CommonProfile)profile;
		}
	}
}
