// Stand-in for the UEFI firmware file builder GenFfs, written for this project from how FVCreator
// calls it and from the firmware file (FFS) format of the UEFI PI specification. It does only what
// FVCreator asks of it: wrap one input unchanged as a raw firmware file.
using System;
using System.IO;

namespace GenFfs
{
    public class Program
    {
        private const int FFS_HEADER_SIZE = 24;
        private const byte EFI_FV_FILETYPE_RAW = 0x01;
        private const byte FFS_ATTRIB_CHECKSUM = 0x40;
        private const byte FFS_FIXED_CHECKSUM = 0xAA;
        // header construction, header valid, data valid
        private const byte EFI_FILE_STATE = 0x07;

        // GenFfs -o OUT -t EFI_FV_FILETYPE_RAW -g GUID [-s] [-v] -i INPUT
        static int Main(string[] args)
        {
            string sOutput = null;
            string sType = null;
            string sGuid = null;
            string sInput = null;
            bool bChecksum = false;
            bool bVerbose = false;

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-o": sOutput = args[++i]; break;
                        case "-t": sType = args[++i]; break;
                        case "-g": sGuid = args[++i]; break;
                        case "-i": sInput = args[++i]; break;
                        case "-s": bChecksum = true; break;
                        case "-v": bVerbose = true; break;
                        default:
                            Console.WriteLine("GenFfs: unknown option {0}", args[i]);
                            return 1;
                    }
                }

                Guid fileGuid;
                if (sOutput == null || sInput == null || sGuid == null || !Guid.TryParse(sGuid, out fileGuid))
                {
                    Console.WriteLine("GenFfs: usage: -o OUT -t EFI_FV_FILETYPE_RAW -g GUID [-s] [-v] -i INPUT");
                    return 1;
                }
                if (sType != "EFI_FV_FILETYPE_RAW")
                {
                    Console.WriteLine("GenFfs: file type {0} is not supported", sType);
                    return 1;
                }
                if (!File.Exists(sInput))
                {
                    Console.WriteLine("GenFfs: input file {0} not found", sInput);
                    return 1;
                }

                byte[] data = File.ReadAllBytes(sInput);
                int size = FFS_HEADER_SIZE + data.Length;
                byte[] header = new byte[FFS_HEADER_SIZE];

                Array.Copy(fileGuid.ToByteArray(), header, 16);
                header[18] = EFI_FV_FILETYPE_RAW;
                header[19] = bChecksum ? FFS_ATTRIB_CHECKSUM : (byte)0;
                header[20] = (byte)size;
                header[21] = (byte)(size >> 8);
                header[22] = (byte)(size >> 16);
                // the header checksum is counted with State and the file checksum as 0
                header[16] = (byte)(0x100 - Sum(header));
                header[17] = bChecksum ? (byte)(0x100 - Sum(data)) : FFS_FIXED_CHECKSUM;
                header[23] = EFI_FILE_STATE;

                using (FileStream outStream = new FileStream(sOutput, FileMode.Create))
                {
                    outStream.Write(header, 0, header.Length);
                    outStream.Write(data, 0, data.Length);
                }

                if (bVerbose)
                {
                    Console.WriteLine("GenFfs: wrote {0}: raw file {1}, {2} bytes", sOutput, fileGuid, size);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("GenFfs: {0}", e.Message);
                return 1;
            }
        }

        // 8-bit sum of the bytes
        private static byte Sum(byte[] bytes)
        {
            byte sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return sum;
        }
    }
}
