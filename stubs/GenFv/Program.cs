// Stand-in for the UEFI firmware volume builder GenFv, written for this project from how FVCreator
// calls it and from the firmware volume (FV) format of the UEFI PI specification. It does only what
// FVCreator asks of it: lay the firmware files that an INF lists into one volume.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GenFv
{
    /// <summary>
    /// Reads from an INF the block size, the block count, the attribute bits set to TRUE or 1, and
    /// the listed firmware files. It writes the files one after another at 8-byte boundaries behind
    /// a 72-byte header and pads the gaps and the tail to whole blocks with the erased byte. It
    /// then fills in the volume header and its checksum and writes the volume to the output path.
    /// An unknown option, a missing block size, an unknown attribute, a missing file or a block
    /// count that is too small prints a message and returns 1 before anything is written.
    /// </summary>
    public class Program
    {
        private const int FV_HEADER_LENGTH = 72;
        private const int FFS_STATE_OFFSET = 23;
        // EFI_FIRMWARE_FILE_SYSTEM2_GUID
        private static readonly Guid FileSystemGuid = new Guid("8C8CE578-8A3D-4F1C-9935-896185C32DD3");

        // EFI_FVB2_* attribute bits by the name the INF gives them, without EFI_ or EFI_FVB2_
        private static readonly Dictionary<string, uint> dAttributeByName = new Dictionary<string, uint>
        {
            { "READ_DISABLED_CAP", 0x1 }, { "READ_ENABLED_CAP", 0x2 }, { "READ_STATUS", 0x4 },
            { "WRITE_DISABLED_CAP", 0x8 }, { "WRITE_ENABLED_CAP", 0x10 }, { "WRITE_STATUS", 0x20 },
            { "LOCK_CAP", 0x40 }, { "LOCK_STATUS", 0x80 }, { "STICKY_WRITE", 0x200 },
            { "MEMORY_MAPPED", 0x400 }, { "ERASE_POLARITY", 0x800 }, { "READ_LOCK_CAP", 0x1000 },
            { "READ_LOCK_STATUS", 0x2000 }, { "WRITE_LOCK_CAP", 0x4000 }, { "WRITE_LOCK_STATUS", 0x8000 },
            { "ALIGNMENT_8", 0x30000 }
        };

        // GenFv -o OUT -i INF [-v]
        static int Main(string[] args)
        {
            string sOutput = null;
            string sInf = null;
            bool bVerbose = false;

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-o": sOutput = args[++i]; break;
                        case "-i": sInf = args[++i]; break;
                        case "-v": bVerbose = true; break;
                        default:
                            Console.WriteLine("GenFv: unknown option {0}", args[i]);
                            return 1;
                    }
                }
                if (sOutput == null || sInf == null)
                {
                    Console.WriteLine("GenFv: usage: -o OUT -i INF [-v]");
                    return 1;
                }

                // read the INF: [options], [attributes] and [files]
                uint blockSize = 0;
                uint numBlocks = 0;
                uint attributes = 0;
                List<string> lsFiles = new List<string>();
                string sSection = "";

                foreach (string sRawLine in File.ReadAllLines(sInf))
                {
                    string sLine = sRawLine.Trim();
                    if (sLine.StartsWith("["))
                    {
                        sSection = sLine.Trim('[', ']').ToLower();
                        continue;
                    }
                    int eq = sLine.IndexOf('=');
                    if (eq < 0)
                    {
                        continue;
                    }
                    string sName = sLine.Substring(0, eq).Trim();
                    string sValue = sLine.Substring(eq + 1).Trim();

                    if (sSection == "options" && sName == "EFI_BLOCK_SIZE")
                    {
                        blockSize = ParseNumber(sValue);
                    }
                    else if (sSection == "options" && sName == "EFI_NUM_BLOCKS")
                    {
                        numBlocks = ParseNumber(sValue);
                    }
                    else if (sSection == "attributes" && (sValue.ToUpper() == "TRUE" || sValue == "1"))
                    {
                        string sKey = sName.Replace("EFI_FVB2_", "").Replace("EFI_", "");
                        if (!dAttributeByName.ContainsKey(sKey))
                        {
                            Console.WriteLine("GenFv: unknown attribute {0}", sName);
                            return 1;
                        }
                        attributes |= dAttributeByName[sKey];
                    }
                    else if (sSection == "files" && sName == "EFI_FILE_NAME")
                    {
                        lsFiles.Add(sValue);
                    }
                }
                if (blockSize == 0)
                {
                    Console.WriteLine("GenFv: EFI_BLOCK_SIZE is missing");
                    return 1;
                }

                // the files, each at the next 8-byte boundary, gaps in the erased byte
                bool bErasedIsOne = (attributes & dAttributeByName["ERASE_POLARITY"]) != 0;
                byte erased = bErasedIsOne ? (byte)0xFF : (byte)0x00;
                MemoryStream volume = new MemoryStream();
                volume.Write(new byte[FV_HEADER_LENGTH], 0, FV_HEADER_LENGTH);

                foreach (string sFile in lsFiles)
                {
                    if (!File.Exists(sFile))
                    {
                        Console.WriteLine("GenFv: file {0} not found", sFile);
                        return 1;
                    }
                    while (volume.Length % 8 != 0)
                    {
                        volume.WriteByte(erased);
                    }
                    byte[] ffs = File.ReadAllBytes(sFile);
                    // with erase polarity 1 the state bits are stored inverted
                    if (bErasedIsOne)
                    {
                        ffs[FFS_STATE_OFFSET] = (byte)~ffs[FFS_STATE_OFFSET];
                    }
                    volume.Write(ffs, 0, ffs.Length);
                }

                // 0 blocks means as many as the files need
                long neededBlocks = (volume.Length + blockSize - 1) / blockSize;
                if (numBlocks == 0)
                {
                    numBlocks = (uint)neededBlocks;
                }
                else if (numBlocks < neededBlocks)
                {
                    Console.WriteLine("GenFv: the files need {0} blocks, {1} are given", neededBlocks, numBlocks);
                    return 1;
                }
                long fvLength = (long)numBlocks * blockSize;
                while (volume.Length < fvLength)
                {
                    volume.WriteByte(erased);
                }

                // EFI_FIRMWARE_VOLUME_HEADER
                byte[] bytes = volume.ToArray();
                BinaryWriter header = new BinaryWriter(new MemoryStream(bytes));
                header.Write(new byte[16]);
                header.Write(FileSystemGuid.ToByteArray());
                header.Write((UInt64)fvLength);
                header.Write(new byte[] { (byte)'_', (byte)'F', (byte)'V', (byte)'H' });
                header.Write(attributes);
                header.Write((UInt16)FV_HEADER_LENGTH);
                header.Write((UInt16)0); // checksum, set below
                header.Write((UInt16)0); // ExtHeaderOffset
                header.Write((byte)0);   // Reserved
                header.Write((byte)2);   // Revision
                header.Write(numBlocks);
                header.Write(blockSize);
                header.Write((UInt64)0); // end of the block map

                // the 16-bit sum of the header is zero
                UInt16 sum = 0;
                for (int i = 0; i < FV_HEADER_LENGTH; i += 2)
                {
                    sum += BitConverter.ToUInt16(bytes, i);
                }
                UInt16 checksum = (UInt16)(0x10000 - sum);
                bytes[50] = (byte)checksum;
                bytes[51] = (byte)(checksum >> 8);

                File.WriteAllBytes(sOutput, bytes);

                if (bVerbose)
                {
                    Console.WriteLine("GenFv: wrote {0}: {1} files, {2} blocks of {3} bytes", sOutput, lsFiles.Count, numBlocks, blockSize);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("GenFv: {0}", e.Message);
                return 1;
            }
        }

        // a number written in hex (0x...) or decimal
        private static uint ParseNumber(string sValue)
        {
            if (sValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.Parse(sValue.Substring(2), NumberStyles.HexNumber);
            }
            return uint.Parse(sValue);
        }
    }
}
