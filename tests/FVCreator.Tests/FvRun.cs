/*
 * Gives each test its own temporary folder, writes inputs into it, runs FVCreator.exe under mono
 * with that folder as working directory and reads back what the run wrote. The static helpers
 * build list XML from fragments and read fields of Metadata.dat at fixed offsets: a 40-byte header
 * followed by EntrySize bytes per entry. Files walks the firmware files of a volume by the sizes
 * in their headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FVCreator.Tests
{
    // A fresh folder in which FVCreator.exe is run with mono, as a user runs it.
    public sealed class FvRun : IDisposable
    {
        public const string PartGuid = "{2D3ADF7E-9C2A-43C6-A420-D0C9431C7801}";
        public const string BlockIo = "<Operation>UPDATE</Operation><UpdateType>BLOCK_IO</UpdateType><BackupType>BLOCK_IO</BackupType>";
        public const string DppOem = "<Operation>UPDATE</Operation><UpdateType>DPP_OEM</UpdateType><BackupType>BLOCK_IO</BackupType>";
        public const string Meta = "<Metadata><BreakingChangeNumber>7</BreakingChangeNumber><FlashType>UFS</FlashType></Metadata>";
        /// <summary>
        /// 16 for FileGuid, 12 for Operation, UpdateType and BackupType, two 311-byte device paths
        /// (4 + 36 + 16 + 255), 36 for MatchIdentifier, 8 for Revision and BinaryType, and two
        /// 291-byte images add up to 1276, with each char marshalled as one byte.
        /// </summary>
        public const int EntrySize = 1276;

        /// <summary>
        /// A new GUID per instance keeps runs from sharing a folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fvcreator-" + Guid.NewGuid());

        public FvRun()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "img"));
        }

        public void Dispose()
        {
            // The recursive delete removes everything the run wrote, including the volume.
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Without a disk the partition is on UFS_LUN4, which the default Meta's UFS accepts.
        /// </summary>
        public static string Part(string name, string disk = "UFS_LUN4")
        {
            return "<DiskType>" + disk + "</DiskType><PartitionName>" + name + "</PartitionName><PartitionTypeGUID>" + PartGuid + "</PartitionTypeGUID>";
        }

        /// <summary>
        /// Callers pass fields as BlockIo or DppOem with further elements appended, which land
        /// ahead of Dest.
        /// </summary>
        public static string Entry(string image, string dest, string backup, string fields = BlockIo)
        {
            return "<FwEntry><InputBinary>" + image + "</InputBinary>" + fields + "<Dest>" + dest + "</Dest><Backup>" + backup + "</Backup></FwEntry>";
        }

        /// <summary>
        /// Meta declares a UFS device and a BreakingChangeNumber of 7.
        /// </summary>
        public static string Xml(string entries, string metadata = Meta)
        {
            return "<FVItems>" + metadata + entries + "</FVItems>";
        }

        // a valid version file
        public static byte[] Version(uint fwVersion = 0x20001, uint lowestVersion = 0x10000, uint size = 28)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("SYSFWVER"));
            writer.Write(0x00010000u);
            writer.Write(size);
            writer.Write(0u);
            writer.Write(fwVersion);
            writer.Write(lowestVersion);
            // a size below 28 gives a file of that length
            byte[] bytes = stream.ToArray().Take((int)Math.Min(size, 28)).ToArray();
            // The CRC is taken while its own field at 16 is still zero and covers the whole
            // returned file: all 28 bytes by default, or 20 when size is 20. A size of 64 keeps 28
            // bytes but records 64.
            BitConverter.GetBytes(Program.CalcCRC32(bytes, (uint)bytes.Length)).CopyTo(bytes, 16);
            return bytes;
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        // writes an image below the folder and returns its bytes
        public byte[] Image(string name, string text = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(name)));
            File.WriteAllText(PathOf(name), text ?? "image " + name + "\n");
            return File.ReadAllBytes(PathOf(name));
        }

        public string Exec(params string[] args)
        {
            // Only the program's path is quoted; the other arguments are joined unquoted.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + string.Join(" ", args));
            info.WorkingDirectory = Dir;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child; standard error is not captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // packs list.xml with the version file (a valid one unless one is there) and img/ as search path
        public string SysFw(string xml)
        {
            File.WriteAllText(PathOf("list.xml"), xml);
            // A test can write its own version file first to have it packed instead.
            if (!File.Exists(PathOf("SYSFW_VERSION.bin")))
            {
                File.WriteAllBytes(PathOf("SYSFW_VERSION.bin"), Version());
            }
            // The order is output, FV type, list, version file, search path.
            return Exec("out.fv", "-FvType", "SYS_FW", "list.xml", "SYSFW_VERSION.bin", "img");
        }

        // the firmware files of an FV, in order
        public List<KeyValuePair<Guid, byte[]>> Files(string fv = "out.fv")
        {
            byte[] bytes = File.ReadAllBytes(PathOf(fv));
            // In the volume header the signature is at 40, the volume length at 32 and the header
            // length at 48.
            Assert.Equal("_FVH", Encoding.ASCII.GetString(bytes, 40, 4));
            Assert.Equal((ulong)bytes.Length, BitConverter.ToUInt64(bytes, 32));

            List<KeyValuePair<Guid, byte[]>> files = new List<KeyValuePair<Guid, byte[]>>();
            int offset = BitConverter.ToUInt16(bytes, 48);
            // The walk stops at the end or at 24 bytes that are all 0xFF, which is erased space
            // when erase polarity is set.
            while (offset + 24 <= bytes.Length && bytes.Skip(offset).Take(24).Any(b => b != 0xFF))
            {
                // The 24-bit size includes the 24-byte header, so the data is size - 24 bytes.
                int size = bytes[offset + 20] | bytes[offset + 21] << 8 | bytes[offset + 22] << 16;
                Assert.Equal(0x01, bytes[offset + 18]); // raw file
                files.Add(new KeyValuePair<Guid, byte[]>(new Guid(bytes.Skip(offset).Take(16).ToArray()),
                                                         bytes.Skip(offset + 24).Take(size - 24).ToArray()));
                // Files start on 8-byte boundaries. For example, a file of 39 bytes at 72 ends at
                // 111, and (111 + 7) & ~7 gives 112 for the next one.
                offset = (offset + size + 7) & ~7;
            }
            return files;
        }

        public byte[] Metadata()
        {
            return File.ReadAllBytes(PathOf("Metadata.dat"));
        }

        // a field of entry i of Metadata.dat
        public static uint U32(byte[] metadata, int entry, int offset)
        {
            // 40 skips the metadata header.
            return BitConverter.ToUInt32(metadata, 40 + entry * EntrySize + offset);
        }

        public static string Text(byte[] metadata, int entry, int offset, int length)
        {
            return Encoding.ASCII.GetString(metadata, 40 + entry * EntrySize + offset, length).TrimEnd('\0');
        }

        public static Guid FileGuid(byte[] metadata, int entry)
        {
            return new Guid(metadata.Skip(40 + entry * EntrySize).Take(16).ToArray());
        }
    }
}
