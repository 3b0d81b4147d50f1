/*
 * Builds and reads zip archives that carry an index.xml entry listing each stored file's name with
 * a CRC written as hex text. Save writes a new archive. Append replaces or adds entries and
 * rewrites the index. UpdateCRC rebuilds the index from the entries already present. Load checks
 * each requested entry's CRC against the index, then parses it into the type of the placeholder
 * object the caller put in the dictionary. Every writing method builds its result in a temp file
 * beside the target, and that file replaces the target only when everything succeeded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Windows.Media.Imaging;
using System.Linq;

namespace SelviRen
	{
	//Index file
	public class FileIndex
		{
		/// <summary>
		/// One index row: Name is the entry name, and Sign is the CRC text that Load compares
		/// character for character.
		/// </summary>
		public class FileIndexEntry
			{
			public string Name { get; set; }
			public string Sign { get; set; }
			}
		/// <summary>
		/// An empty array rather than null means an archive with no readable index.xml simply lists
		/// no files, so Load reports FileNotExist for every key.
		/// </summary>
		public FileIndexEntry[] List = new FileIndexEntry[0];
		}

	//Compression tool
	class ZipUtil
		{
		//Preservation
		public static LibParam.AppError Save(string filePath, Dictionary<string, Stream> fileList)
			{
			// Writes each stream in fileList as an entry named by its key, then index.xml. An
			// empty dictionary gives BadParam, and no file is touched.
			LibParam.AppError err = LibParam.AppError.NoError;

			//There is no zip file
			if (fileList.Count == 0)
				{
				err = LibParam.AppError.BadParam;
				}

			if (err == LibParam.AppError.NoError)
				{
				//Temporal path
				string tempFilePath = LibUtil.GetTempFilePath(LibUtil.GetDirectoryName(filePath));

				//Zip compression file publication
				try {
					// The archive is built in a temp file in the target's folder, so an existing
					// archive survives until the new one is complete.
					using (ZipArchive za = ZipFile.Open(tempFilePath, ZipArchiveMode.Create))
						{
						int count = 0;
						FileIndex index = new FileIndex();
						// The index gets one row per dictionary pair, filled in the dictionary's
						// enumeration order.
						index.List = new FileIndex.FileIndexEntry[fileList.Count];
						if (index != null)
							{
							foreach (KeyValuePair<string, Stream> s in fileList)
								{
								index.List[count] = new FileIndex.FileIndexEntry();
								index.List[count].Name = s.Key;
								// Sign is the CRC as uppercase hex padded to at least four digits,
								// e.g. 0x1A2B gives "1A2B" and 0xF gives "000F".
								index.List[count].Sign = string.Format("{0:X4}", LibUtil.calc_crc(s.Value));
								ZipArchiveEntry entry = za.CreateEntry(s.Key);
								using ( Stream destination = entry.Open() )
									{
									s.Value.CopyTo(destination);
									}
								count++;
								}
							if (err == LibParam.AppError.NoError)
								{
								MemoryStream memoryStream = new MemoryStream();
								// XmlUtil.Save leaves the memory stream rewound, so the CopyTo
								// below copies the whole index.
								err = XmlUtil.Save(index, memoryStream);
								if (err == LibParam.AppError.NoError)
									{
									// index.xml is written last, after all data entries.
									ZipArchiveEntry entry = za.CreateEntry("index.xml");
									using ( Stream destination = entry.Open() )
										{
										memoryStream.CopyTo( destination );
										}
									}
								}
							}
						}
					}
				catch (System.SystemException)
					{
					// Any system exception while building the archive becomes FileWrite, and the
					// temp file is removed below.
					err = LibParam.AppError.FileWrite;
					}

				//Temporary file release
				if (err == LibParam.AppError.NoError)
					{
					try {
						// The old file is deleted first because File.Move does not overwrite an
						// existing target.
						LibUtil.FileDelete(filePath);
						File.Move(tempFilePath, filePath);
						}
					catch (System.SystemException)
						{
						err = LibParam.AppError.FileWrite;
						}
					}
                //Release temporary path
				if (File.Exists(tempFilePath))
					{
					// Removes the temp file if it is still there after a build or move failure.
					LibUtil.FileDelete(tempFilePath);
					}
				}

			return err;
			}

		//File addition
		public static LibParam.AppError Append(string filePath, Dictionary<string, Stream> fileList)
			{
			// Removes entries and index rows whose names match fileList keys, then adds every
			// stream as a new entry with a new row. If no archive exists, or its index.xml cannot
			// be read, the work falls back to Save.
			LibParam.AppError err = LibParam.AppError.NoError;
			FileIndex index = new FileIndex();
			ZipArchiveEntry entry;
			int fileCount = 0;

			//There is no zip file
			if (fileList.Count == 0)
				{
				err = LibParam.AppError.BadParam;
				}

			//Confirmation of index file existence
			if (err == LibParam.AppError.NoError)
				{
				bool IndexExists = false;
				if (File.Exists(filePath))
					{
					// Any error while reading the old archive is ignored, and the archive is
					// treated as having no index.
					try
						{
						using (ZipArchive za = ZipFile.OpenRead(filePath))
                            {
							ReadOnlyCollection<ZipArchiveEntry> d = za.Entries;
							for (int i = 0; i < d.Count(); i++)
								{
								if ( string.Compare(d[i].Name, "index.xml", true) == 0 )
									{
									// Only an index that parses counts. If the index is
									// unreadable, Save rebuilds the archive from fileList alone,
									// so the old archive's other entries are lost.
									if (XmlUtil.Load(out index, d[i].Open()) == LibParam.AppError.NoError)
										{
										IndexExists = true;
										}
									}
								}
							}
						}
					catch
						{
						}
					}
				if (!IndexExists)
					{
					// Save's result is returned directly, skipping the copy-and-update path below.
					return Save(filePath, fileList);
					}
				}

			if (err == LibParam.AppError.NoError)
				{
				string tempFilePath = LibUtil.GetTempFilePath(LibUtil.GetDirectoryName(filePath));
				//Copy of zip file
				try {
					// The update runs on a copy, so the original stays intact if anything fails
					// before the final move.
					File.Copy(filePath, tempFilePath);

					//Log-in of zip file
					using (ZipArchive za = ZipFile.Open(tempFilePath, ZipArchiveMode.Update))
						{
						ReadOnlyCollection<ZipArchiveEntry> d = za.Entries;
						for (int i = 0; i < fileList.Count(); i++)
							{
							//Confirmation of deleted file name
							entry = za.GetEntry(fileList.ElementAt(i).Key);
							// An existing entry with the same name is removed, so the new data
							// replaces it instead of sitting beside it.
							if (entry != null)
								{
								//Delete file
								entry.Delete();
								}
							//Index deleted file name
							for (int j = 0; j < index.List.Count(); j++)
								{
								// Matching rows are removed ignoring case. The tail shifts down
								// one place unless the match is the last row, the array shrinks by
								// one, and j steps back so the shifted row is checked too. E.g.
								// rows A,B,C with B removed become A,C, and C is checked next.
								if ( string.Compare(index.List[j].Name, fileList.ElementAt(i).Key, true) == 0 )
									{
									if (index.List.Count() - j >= 2)
										{
										Array.Copy(index.List, j+1, index.List, j, index.List.Count() - j - 1);
										}
									Array.Resize(ref index.List, index.List.Count() - 1);
									j--;
									}
								}
							}
						//Indexes have a new file
						entry = za.GetEntry("index.xml");
						// The old index.xml entry is dropped so that only one fresh index exists
						// after the additions.
						if (entry != null)
							{
							//Delete index file
							entry.Delete();
							}

						//Add file
						foreach (KeyValuePair<string, Stream> s in fileList)
							{
							// Each new row goes at the end: the array grows by one and the row is
							// written at the old length.
							fileCount = index.List.Count();
							Array.Resize(ref index.List, index.List.Count() + 1);
							index.List[fileCount] = new FileIndex.FileIndexEntry();
							index.List[fileCount].Name = s.Key;
							index.List[fileCount].Sign = string.Format("{0:X4}", LibUtil.calc_crc(s.Value));
							ZipArchiveEntry s_entry = za.CreateEntry(s.Key);
							using ( Stream destination = s_entry.Open() )
								{
								s.Value.CopyTo( destination );
								}
							}

                        //write index
						if (err == LibParam.AppError.NoError)
							{
							// The rewritten index holds the surviving old rows followed by the new
							// ones.
							MemoryStream memoryStream = new MemoryStream();
							err = XmlUtil.Save(index, memoryStream);
							if (err == LibParam.AppError.NoError)
								{
								ZipArchiveEntry d_entry = za.CreateEntry("index.xml");
								using ( Stream destination = d_entry.Open() )
									{
									memoryStream.CopyTo( destination );
									}
								}
							}
						}					
					}
				catch	(System.SystemException)
					{
					// On a system exception the temp copy is deleted below, and the original
					// archive stays unchanged.
					err = LibParam.AppError.FileWrite;
					}

				//Temporary file rewriting
				if (err == LibParam.AppError.NoError)
					{
					try {
						LibUtil.FileDelete(filePath);
						File.Move(tempFilePath, filePath);
						}
					catch	(System.SystemException)
						{
						err = LibParam.AppError.FileWrite;
						}
					}
				else
					{
					LibUtil.FileDelete(tempFilePath);
					}
				}

			return err;
			}

		//CRC Acquisition
		public static LibParam.AppError Load(string filePath, Dictionary<string, object> fileList)
			{
			// Reads index.xml, then takes each key of fileList in order. For each key it finds the
			// matching index row and entry, checks the CRC, and parses the entry according to the
			// placeholder stored under that key, putting the result back in the dictionary.
			// Processing stops at the first error.
			LibParam.AppError err = LibParam.AppError.NoError;

			//Zip Expansion
			try {
				using (ZipArchive za = ZipFile.OpenRead(filePath))
					{
					ReadOnlyCollection<ZipArchiveEntry> d = za.Entries;

					FileIndex index = new FileIndex();
					for (int i = 0; i < d.Count; i++)
						{
						//Acquisition of index files
						if (string.Compare(d[i].Name, "index.xml", true) == 0)
							{
							// Only the first entry named index.xml is read. If none exists or it
							// fails to parse, the index stays empty and the first key fails with
							// FileNotExist.
							XmlUtil.Load(out index, d[i].Open());
							break;
							}
						}
					//CRC Confirmation
					for (int i = 0; (i < fileList.Count()) && (err == LibParam.AppError.NoError); i++)
						{
						string tag = fileList.Keys.ElementAt(i);
						object f = fileList[tag];	//tagPoint preservation
						// Clearing the value first means that after an error the failing key holds
						// null, earlier keys hold loaded objects and later keys keep their
						// placeholders.
						fileList[tag] = null;
						int j;
						//File name search
						for (j = 0; j < index.List.Count(); j++)
							{
							if (string.Compare(index.List[j].Name, tag, true) == 0)
								{
								break;
								}
							}
						int k;
						for (k = 0; k < d.Count(); k++)
							{
							if (string.Compare(d[k].Name, tag, true) == 0)
								{
								break;
								}
							}
						// Both an index row and an archive entry with the key's name, ignoring
						// case, must exist. A loop ending at its count means that one was not
						// found.
						if (j == index.List.Count() || k == d.Count())
							{
							//FileNotExist
							err = LibParam.AppError.FileNotExist;
							}
						if (err == LibParam.AppError.NoError)
							{
							// The entry is read fully into memory for its CRC, whose hex text must
							// equal the stored Sign exactly.
							Stream s = d[k].Open();
							MemoryStream memoryStream = new MemoryStream();
							s.CopyTo( memoryStream );
							string crc = string.Format("{0:X4}", LibUtil.calc_crc(memoryStream));
							memoryStream.Close();
							s.Close();
							if (!index.List[j].Sign.Equals(crc))
								{
								//CrcError
								err = LibParam.AppError.CrcError;
								}
							}
						if (err == LibParam.AppError.NoError)
							{
							// The placeholder's runtime type picks the parser, with the checks
							// running in this order. Each branch opens the entry again because the
							// CRC pass used up the earlier stream.
							if (f is UserProfileFile)
								{
								UserProfileFile appProflleFile;
								err = XmlUtil.Load(out appProflleFile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = appProflleFile;
									}
								}
							else if (f is UserMProfileFile)
								{
								UserMProfileFile appProflleFile;
								err = XmlUtil.Load(out appProflleFile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = appProflleFile;
									}
								}
							else if (f is KeyboardProfile)
								{
								KeyboardProfile profile;
								err = XmlUtil.Load(out profile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = profile;
									}
								}
							else if (f is MouseProfile)
								{
								MouseProfile profile;
								err = XmlUtil.Load(out profile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = profile;
									}
								}
							else if (f is DefaultProfile)
								{
								DefaultProfile profile;
								err = XmlUtil.Load(out profile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = profile;
									}
								}
							else if (f is ApplicationProfile)
								{
								ApplicationProfile profile;
								err = XmlUtil.Load(out profile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = profile;
									}
								}
                            else if ( f is BitmapImage )
								{
								MemoryStream memoryStream = new MemoryStream();
                                Stream s = d[k].Open();
								s.CopyTo( memoryStream );
								memoryStream.Seek( 0, SeekOrigin.Begin );
								BitmapImage image = new BitmapImage();
								// OnLoad makes the image read all its bytes during EndInit, so it
								// does not depend on the memory stream afterwards.
								image.CacheOption = BitmapCacheOption.OnLoad;
								image.BeginInit();
								image.StreamSource = memoryStream;
								image.EndInit();
								fileList[tag] = image;
								}
							else if (f is IProfileBase)
								{
								// An IProfileBase placeholder parses the entry itself through
								// Read, which gets the placeholder by ref and may replace it.
								IProfileBase profile = (IProfileBase)f;
								err = profile.Read(ref profile, d[k].Open());
								if (err == LibParam.AppError.NoError)
									{
									fileList[tag] = profile;
									}
								}
							else
								{
								// A placeholder of any other type, or null, gives BadParam.
								err = LibParam.AppError.BadParam;
								}
							}
						}
					}
				}
			catch
				{
				// Any exception, such as a missing or unreadable archive, becomes FileRead.
				err = LibParam.AppError.FileRead;
				}
			return err;
			}

        //Updating index files
		public static LibParam.AppError UpdateCRC(string filePath)
			{
			// Rebuilds index.xml from the archive's current entries, recording each entry's name
			// and CRC. The old index entry is deleted before the rows are built. A missing archive
			// gives BadParam.
			LibParam.AppError err = LibParam.AppError.NoError;
			FileIndex index = new FileIndex();
			//File existence determining
			if (!File.Exists(filePath))
				{
				//BadParam
				err = LibParam.AppError.BadParam;
				}

			if (err == LibParam.AppError.NoError)
				{
				ZipArchiveEntry entry;

				string tempPath = LibUtil.GetTempFilePath(LibUtil.GetDirectoryName(filePath));
				//Copy of zip file
				try {
					// As in Append, the work happens on a copy, which replaces the original only
					// on success.
					File.Copy(filePath, tempPath);

					//Load into zip file
					using (ZipArchive za = ZipFile.Open(tempPath, ZipArchiveMode.Update))
						{
						ReadOnlyCollection<ZipArchiveEntry> d = za.Entries;

						//Confirmation of index file
						entry = za.GetEntry("index.xml");
						if (entry != null)
							{
							//Delete index file
							entry.Delete();
							}
						index.List = new FileIndex.FileIndexEntry[d.Count()];
						for (int k = 0; k < d.Count(); k++)
							{
							Stream s = d[k].Open();
							MemoryStream memoryStream = new MemoryStream();
							s.CopyTo( memoryStream );
							string crc = string.Format("{0:X4}", LibUtil.calc_crc(memoryStream));
							memoryStream.Close();
							s.Close();
							//Update index name
							index.List[k] = new FileIndex.FileIndexEntry();
							// Name is the entry's file name without any folder part, which is what
							// Load compares keys against.
							index.List[k].Name = d[k].Name;
							index.List[k].Sign = crc;
							}
						//Publication of index files
						if (err == LibParam.AppError.NoError)
							{
							MemoryStream memoryStream = new MemoryStream();
							err = XmlUtil.Save(index, memoryStream);
							if (err == LibParam.AppError.NoError)
								{
								ZipArchiveEntry d_entry = za.CreateEntry("index.xml");
								using ( Stream destination = d_entry.Open() )
									{
									memoryStream.CopyTo( destination );
									}
								}
							}
						}
					}
				catch	(System.SystemException)
					{
					err = LibParam.AppError.FileWrite;
					}

				//Copy new policy
				if (err == LibParam.AppError.NoError)
					{
					try {
						LibUtil.FileDelete(filePath);
						File.Move(tempPath, filePath);
						}
					catch	(System.SystemException)
						{
						err = LibParam.AppError.FileWrite;
						}
					}
				else
					{
					// On failure only the temp copy is removed, and the original archive stays as
					// it was.
					LibUtil.FileDelete(tempPath);
					}
				}
			return err;
			}

		//Zip file determination existence
		public static bool Contains(string filePath, string name)
			{
			// True when any entry name passes LibUtil.ContainsI with the given name. A missing or
			// unreadable archive gives false.
			bool OK = false;
			try {
				using (ZipArchive za = ZipFile.OpenRead(filePath))
					{
					ReadOnlyCollection<ZipArchiveEntry> d = za.Entries;

					FileIndex index = new FileIndex();
					for (int i = 0; i < d.Count; i++)
						{
						if ( LibUtil.ContainsI(d[i].Name, name) )
							{
							OK = true;
							break;
							}
						}
					}
				}
			catch
				{
				}

			return OK;
			}
      }
  }
