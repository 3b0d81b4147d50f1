/*
 * Converts objects to XML and back with XmlSerializer, using UTF-8 without a byte-order mark and
 * no namespace declarations. The file overloads report success as a bool, and the stream overloads
 * return an AppError code. Every exception is caught, logged through Log.WriteLine with the method
 * name as title, and turned into an error result instead of being thrown. The Load overloads first
 * set the out value to a new T, so a caller always receives an object, even after a failure.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO.Compression;

namespace SelviRen
	{
	class XmlUtil
		{
		public static bool Save<T>(T ProfileObject, string FilePath)
			{
			LibParam.AppError	err = LibParam.AppError.NoError;

			try	{
				XmlSerializer xs = new XmlSerializer(typeof(T));
				// false overwrites any existing file, and UTF8Encoding(false) writes no byte-order
				// mark.
				StreamWriter sw = new StreamWriter(FilePath, false, new System.Text.UTF8Encoding(false));
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// Mapping the empty prefix to an empty namespace keeps XmlSerializer from adding
				// the xsi and xsd declarations to the root element.
				ns.Add("", "");
				xs.Serialize(sw, ProfileObject, ns);	
				sw.Close();
				}
			catch (Exception exp)
				{
				err	= LibParam.AppError.Error;
				Log.WriteLine(exp, "Save");
				}
            // True only when serialization finished without an exception.
            return err == LibParam.AppError.NoError ? true : false;
			}

		public static bool Load<T>(out T ProfileObject, string FilePath) where T : new()
			{
			LibParam.AppError	err = LibParam.AppError.NoError;
			ProfileObject = new T();

			// A missing file gives false without any attempt to read, and ProfileObject stays the
			// new T.
			if ( !File.Exists(FilePath) )
				{
				err = LibParam.AppError.FileNotExist;
				}

			if (err == LibParam.AppError.NoError)
				{
				try {
					XmlSerializer xs = new XmlSerializer(typeof(T));
					StreamReader sr = new StreamReader(FilePath, new System.Text.UTF8Encoding(false));
					ProfileObject = (T)xs.Deserialize(sr);
					sr.Close();
					}
				catch (Exception exp)
					{
					err	= LibParam.AppError.Error;
					Log.WriteLine(exp, "Load");
					}
				}

            return err == LibParam.AppError.NoError ? true : false;
			}

		public static LibParam.AppError Save<T>(T ProfileObject, MemoryStream memoryStream)
			{
			LibParam.AppError	err = LibParam.AppError.NoError;
			try	{
				XmlSerializer xs = new XmlSerializer(typeof(T));
				// The writer is flushed but never closed, so the memory stream stays open for the
				// caller.
				StreamWriter sw = new StreamWriter(memoryStream, new System.Text.UTF8Encoding(false));
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				ns.Add("", "");
				xs.Serialize(sw, ProfileObject, ns);	
				sw.Flush();
				// Rewinding lets the caller copy the XML from its start right away, which ZipUtil
				// relies on when it copies the index into an archive entry.
				memoryStream.Seek( 0, SeekOrigin.Begin );
				}
			catch (Exception exp)
				{
				err	= LibParam.AppError.Error;
				Log.WriteLine(exp, "Save");
				}
            return err;
			}

		public static LibParam.AppError Load<T>(out T ProfileObject, MemoryStream memoryStream) where T : new()
			{
			LibParam.AppError	err = LibParam.AppError.NoError;
			// Starting from a new T gives the caller a usable object even when deserialization
			// throws.
			ProfileObject = new T();

			if (err == LibParam.AppError.NoError)
				{
				try {
					XmlSerializer xs = new XmlSerializer(typeof(T));
                    StreamReader sr = new StreamReader(memoryStream, new System.Text.UTF8Encoding(false));
                    ProfileObject = (T)xs.Deserialize(sr);
					// Closing the reader also closes the stream passed in.
					sr.Close();
					}
				catch (Exception exp)
					{
					err	= LibParam.AppError.Error;
					Log.WriteLine(exp, "Load");
					}
				}
            return err;
			}

		/// <summary>
		/// Works like the MemoryStream overload but takes any Stream, such as an opened zip entry,
		/// and closes it the same way.
		/// </summary>
		public static LibParam.AppError Load<T>(out T ProfileObject, Stream memoryStream) where T : new()
			{
			LibParam.AppError	err = LibParam.AppError.NoError;
			ProfileObject = new T();

			if (err == LibParam.AppError.NoError)
				{
				try {
					XmlSerializer xs = new XmlSerializer(typeof(T));
					StreamReader sr = new StreamReader(memoryStream, new System.Text.UTF8Encoding(false));
                    ProfileObject = (T)xs.Deserialize(sr);
					sr.Close();
					}
				catch (Exception exp)
					{
					err	= LibParam.AppError.Error;
					Log.WriteLine(exp, "Load");
					}
				}
            return err;
			}

		/// <summary>
		/// Reads the stream as a T into ProfileObject, which keeps its value when the read fails.
		/// Like Load, this closes the stream passed in.
		/// </summary>
		public static LibParam.AppError ReadXmlAs<T>(ref T ProfileObject, Stream memoryStream)
			{
			LibParam.AppError	err = LibParam.AppError.NoError;
			try {
				XmlSerializer xs = new XmlSerializer(typeof(T));
				StreamReader sr = new StreamReader(memoryStream, new System.Text.UTF8Encoding(false));
				ProfileObject = (T)xs.Deserialize(sr);
				sr.Close();
				}
			catch (Exception exp)
				{
				err	= LibParam.AppError.Error;
				Log.WriteLine(exp, "ReadXmlAs");
				}
			return err;
			}
		}
	}
