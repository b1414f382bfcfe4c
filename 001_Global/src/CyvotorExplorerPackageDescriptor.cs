/*
 * Describes a firmware install package: a PackageDescriptor holds release details and a directory
 * list of PackageFileEntry records, and the whole object is read and written as XML with
 * XmlSerializer. Create loads a descriptor from an XML file. Recall loads one from a byte array
 * and also returns the MD5 hash of those bytes. Save serializes to memory, hashes the result,
 * writes the same bytes to a file and returns the hash. CheckSum compares two such hashes byte by
 * byte.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Cryptography;
using Agilent.CYVOTOR.Explorer.Utility;

namespace Agilent.CYVOTOR.Explorer.FirmwareInstall
{
    [Serializable]
    [XmlRoot(IsNullable = false)]
    public class PackageFileEntry
    {
        public string m_DestFile;
        public DateTime m_DateTime;
        public FileAttributes m_Attributes;
        public uint m_Length;
        public string m_Description;

        public uint m_Offset;   // relative offset within package file
        public byte[] m_Checksum;
        public string m_Args;

        public string m_SrcFile;

        public PackageFileEntry()
        {
            m_DestFile = null;
            m_Description = null;
            m_Length = 0;

            m_Offset = 0;
            m_Checksum = null;
            m_Args = null;

            m_SrcFile = null;
        }

        /// <summary>
        /// Records source, destination and arguments; length, offset and checksum stay zero or
        /// null, the time stamp is the current local time, and attributes default to ReadOnly plus
        /// Archive.
        /// </summary>
        public PackageFileEntry(string source, string destFile, string args)
        {
            m_DestFile = destFile;
            m_SrcFile = source;
            m_Args = args;

            m_Length = 0;
            m_Offset = 0;
            m_Checksum = null;

            m_Description = null;

            m_DateTime = DateTime.Now;
            m_Attributes = FileAttributes.ReadOnly | FileAttributes.Archive;
        }
    }

    [Serializable]
    [XmlInclude(typeof(PackageFileEntry))]
    [XmlRoot(IsNullable = false)]
    public class PackageDescriptor
    {
        public string m_Name;
        public string m_ReleaseVersion;
        public string m_ReleaseDate;
        public string m_ReleaseNotes;

        /// <summary>
        /// The list is untyped, so the XmlInclude on the class is what lets the serializer write
        /// and read PackageFileEntry items inside it.
        /// </summary>
        public ArrayList m_Directory;

        public enum FileExtension
        {
            EXT_NONE = 0,
            EXT_PKG,
            EXT_VERSION
        }
        
        public FileExtension m_AutoName;

        public PackageDescriptor()
        {
            m_Name = null;
            m_ReleaseVersion = null;
            m_ReleaseDate = null;
            m_ReleaseNotes = null;
            m_Directory = null;
            m_AutoName = FileExtension.EXT_NONE;
        }

        public static PackageDescriptor Create(string xmlFile)
        {
            XmlSerializer ser = new XmlSerializer(typeof(PackageDescriptor));
            // FileMode.Open throws if the XML file does not exist.
            using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
            {
                return (PackageDescriptor) ser.Deserialize(fs);
            }
        }

        public static PackageDescriptor Recall(byte[] xmlMemory, out byte[] md5value)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The hash covers the raw input bytes as given, before deserializing, so it matches
            // what Save returned only if those bytes are unchanged.
            md5value = md5.ComputeHash(xmlMemory);

            XmlSerializer ser = new XmlSerializer(typeof(PackageDescriptor));
            MemoryStream ms = new MemoryStream(xmlMemory, false);
            return (PackageDescriptor)ser.Deserialize(ms);
        }

        /// <summary>
        /// Returns false if either array is null or the lengths differ, and true only when every
        /// byte matches; two empty arrays give true.
        /// </summary>
        public static bool CheckSum(ref byte[] src1, ref byte[] src2)
        {
            if (src1 == null || src2 == null)
                return false;

            if (src1.Length != src2.Length)
            {
                return false;
            }

            for (int i = 0; i < src1.Length; i++)
            {
                if (src1[i] != src2[i])
                    return false;
            }
            return true;
        }

        public byte[] Save(string xmlFile)
        {
            // serializing /////////////////////////////////////
            XmlSerializer ser = new XmlSerializer(typeof(PackageDescriptor));            
            MemoryStream memOut = new MemoryStream();
            ser.Serialize(memOut, this);
            // calculation of MD5 check sum
            memOut.Seek(0, SeekOrigin.Begin);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] md5value = md5.ComputeHash(memOut);
            memOut.Seek(0, SeekOrigin.Begin);
            using (FileStream fs = new FileStream(xmlFile, FileMode.Create, FileAccess.Write))
            {
                // ToArray returns the whole buffer whatever the position, so the file holds
                // exactly the bytes that were hashed.
                fs.Write(memOut.ToArray(), 0, (int)memOut.Length);
            }
            return md5value;
        }
    }
}
