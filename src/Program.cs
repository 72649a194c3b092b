/*
 * Builds a firmware volume (FV) file by driving two command-line tools that are stored as manifest
 * resources of this assembly. Main writes the tools into the working directory, runs the GenFfs
 * tool once per input to make FFS files, lists those files in a generated FVMain.inf, and runs the
 * GenFv tool on that INF. For SYS_FW it first reads and checks a version binary, parses an XML
 * list of firmware entries into GlobalDynamicVariable, validates each entry and turns it into a
 * metadata record, writes the records to Metadata.dat, and then packs every input plus
 * Metadata.dat. For EC_FW it packs a single binary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace FVCreator
{
    /// <summary>
    /// No state is kept in the class apart from the constants below. The static methods pass
    /// everything to each other as parameters, mostly by ref. Every generated or extracted file is
    /// read and written by bare name in the current working directory.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Buffer size, in bytes, used when copying each embedded resource out to disk. Any
        /// positive size produces the same file; it only changes how many reads the copy takes.
        /// </summary>
        private const int EXECUTABLE_BLOCK_SIZE = 4096;
        private const string FV_MAIN_INF_NAME = "FVMain.inf";
        /// <summary>
        /// Printed when the tool is run with a single -v argument.
        /// </summary>
        private const string TOOL_VERSION_STRING = "1.1";
        /// <summary>
        /// This constant and the next are written as the first two words of the Metadata.dat
        /// header.
        /// </summary>
        private const uint SYS_FW_METADATA_HEADER_SIGNATURE1 = 0x2E1946FB;
        private const uint SYS_FW_METADATA_HEADER_SIGNATURE2 = 0x7F744D57;
        private const string SYS_FW_METADATA_FILE = "Metadata.dat";
        /// <summary>
        /// Compared with the version binary's Signature field after that field is turned into bytes
        /// and read as ASCII. Because the constant has eight characters, it can only match when the
        /// field converts to exactly eight bytes.
        /// </summary>
        private const string SYS_FW_VERSION_DATA_SIGNATURE = "SYSFWVER";
        /// <summary>
        /// Compared with the version binary's Revision field rendered as major.minor. The major
        /// number is the upper 16 bits and the minor number the lower 16, so only a Revision of
        /// 0x00010000 matches.
        /// </summary>
        private const string SYS_FW_VERSION_DATA_REVISION = "1.0";
        private const uint SYS_FW_METADATA_HEADER_REVISION = 5;
        /// <summary>
        /// Written as an entry's Revision when no FwEntry anywhere in the XML has a BinaryType tag.
        /// SYS_FW_METADATA_REVISION_V2 is written instead for entries that do carry one.
        /// </summary>
        private const uint SYS_FW_METADATA_REVISION = 1;
        private const uint SYS_FW_METADATA_REVISION_V2 = 2;

        // static main function
        static void Main(string[] args)
        {
            // Stays "0" here. ProcessSysFwFFSCreation takes it by value and hands its own copy by
            // reference to ParseInputXml, so the parsed value reaches GenerateSysFwMetaDataFile
            // without coming back to Main.
            string sBreakingChangeNumber = "0";
            // Names of the FFS files produced so far, in creation order. The same list is the FV's
            // file list and the list of files to delete on exit.
            List<string> lsFFs = new List<string>();
            List<string> lsSearchPaths = new List<string>();
            // Carries the parsed raw entries, the lookup tables, the XML-wide flags and the
            // finished metadata list between the SYS_FW steps.
            GlobalDynamicVariable gDynamicVar = new GlobalDynamicVariable();
            // Filled from the version binary and later passed to the metadata writer, which takes
            // its version fields from it.
            QSYS_FW_VERSION_DATA FwVerBinaryData = new QSYS_FW_VERSION_DATA();
            FV_TYPE FvType = FV_TYPE.UNKNOWN;
            // Declared before the try so that the catch can still delete whatever was extracted.
            List<string> lsAllExes = new List<string>();

            // Any exception from here on goes to the catch at the end, which prints the message
            // and removes the files made so far. This includes the IndexOutOfRangeException raised
            // when fewer arguments are given than the chosen FV type reads.
            try
            {
                // Extract all the internal executables and return the list of all executables
                lsAllExes = ReGenerateAllExecutables();
                // Each tool is found by a case-insensitive substring match on the resource names.
                // The first resource whose name contains the pattern is used.
                string sGenffs = GetExeName(lsAllExes, "Genffs");
                string sGenfv = GetExeName(lsAllExes, "Genfv");

                // check input arguments.
                if (sGenffs == null || sGenfv == null)
                {
                    Console.WriteLine("GenFFS.exe or GenFv.exe is not available!\n");
                    RemoveFiles(lsAllExes);
                    return;
                }
                else if ((args.Length == 1) && (args[0].Equals("-v", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Only a lone -v argument, in any case, prints the version. Otherwise args[0]
                    // is taken as the output file name, even when it is -v.
                    Console.WriteLine("Version: {0}", TOOL_VERSION_STRING);
                    RemoveFiles(lsAllExes);
                    return;
                }

                // check second input argument: -FvType
                string sOutputFileName = args[0];
                // The argument layout is fixed: the output file, the literal -FvType, the type
                // name, and then type-specific arguments from index 3 on.
                if (args[1].Equals("-FvType", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The parse ignores case, so sys_fw and SYS_FW both select SYS_FW.
                    // Enum.TryParse also accepts a numeric string, and any parsed value other than
                    // SYS_FW or EC_FW reaches the default branch below.
                    if (!Enum.TryParse<FV_TYPE>(args[2], true, out FvType))
                    {
                        Console.WriteLine("Invalid FvType detected {0}!\n", args[2]);
                        RemoveFiles(lsAllExes);
                        return;
                    }
                }
                else
                {
                    Console.WriteLine("Invalid arguments!\n");
                    PrintHelp();
                    RemoveFiles(lsAllExes);
                    return;
                }

                switch (FvType)
                {
                    case FV_TYPE.SYS_FW:
                        {
                            // SYS_FW expects the XML at index 3, the version binary at index 4,
                            // and zero or more search paths after that. For example, out.fv
                            // -FvType SYS_FW fw.xml ver.bin dirA dirB gives lsSearchPaths = [dirA,
                            // dirB], which are searched in that order.
                            string sXMLFileName = args[3];
                            string sFwVerBinaryFile = args[4];
                            for (int i = 5; i < args.Length; i++)
                            {
                                lsSearchPaths.Add(args[i]);
                            }

                            // lsFFs is passed by ref so that the FFS files already created are
                            // still known here after a failure, and can be deleted.
                            if (!ProcessSysFwFFSCreation(sXMLFileName, sFwVerBinaryFile, sGenffs, 
                                sBreakingChangeNumber, ref FwVerBinaryData, ref lsFFs, ref lsSearchPaths, ref gDynamicVar))
                            {
                                Console.WriteLine("ProcessSysFwFFSCreation failed!\n");

                                // remove all extracted executable files
                                RemoveFiles(lsAllExes);

                                // remove all generated FFS files.
                                RemoveFiles(lsFFs);
                                return;
                            }
                        }
                        break;

                    case FV_TYPE.EC_FW:
                        {
                            string sEcFwFileName = args[3];

                            uint FwVersion = 0;
                            uint LowestSupportedFwVersion = 0;

                            if (!ProcessEcFwFFSCreation(sEcFwFileName, sGenffs, ref lsFFs, ref FwVersion, ref LowestSupportedFwVersion))
                            {
                                Console.WriteLine("ProcessEcFwFFSCreation failed!\n");

                                // remove all extracted executable files
                                RemoveFiles(lsAllExes);

                                // remove all generated FFS files.
                                RemoveFiles(lsFFs);
                                return;
                            }
                        }
                        break;

                    // Reached by UNKNOWN or by any other parsed value. Nothing has been generated
                    // yet, so only the extracted tools are removed.
                    default:
                        Console.WriteLine("Invalid FvType: {0}", FvType);
                        RemoveFiles(lsAllExes);
                        return;

                }

                // generate the final FV file
                if (!GenerateFV(sOutputFileName, ref lsFFs, sGenfv))
                {
                    // GenerateFV fails when GenFv leaves no output file. The FFS inputs and the
                    // tools are deleted on this path just as they are after success.
                    Console.WriteLine("GenerateFV failed.\n");
                    RemoveFiles(lsFFs);
                    RemoveFiles(lsAllExes);
                    return;
                }

                // remove all generated FFS files.
                RemoveFiles(lsFFs);

                // remove all extracted executable files
                RemoveFiles(lsAllExes);

            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
                RemoveFiles(lsFFs);
                RemoveFiles(lsAllExes);
            }
        }

        #region Crc

        /// <summary>
        /// Returns the low len bits of data in reverse order; any bits above len are dropped.
        /// Example: Reflect(0b0001, 4) has bit 0 set, so bit 3 of the result is set, giving 0b1000
        /// = 8. Likewise Reflect(0x01, 8) gives 0x80.
        /// </summary>
        public static UInt32 Reflect(UInt32 data, UInt32 len)
        {
            uint resData = 0;

            for (UInt32 i = 0; i < len; i++)
            {
                if ((data & 1) != 0x00)
                {
                    // Input bit i moves to output bit len-1-i. The callers pass 8 and 32, which
                    // keep the shift count between 0 and 31.
                    resData |= 1u << (int)(len - 1 - i);
                }
                data >>= 1;
            }

            return resData;
        }

        /// <summary>
        /// Computes, bit by bit, the CRC-32 of the first len bytes of buffer. It uses polynomial
        /// 0x04C11DB7, initial value and final XOR 0xFFFFFFFF, and reflected input and output.
        /// These are the parameters of the common zlib/Ethernet CRC-32, whose check value for the
        /// ASCII text 123456789 is 0xCBF43926. With len = 0 the remainder stays 0xFFFFFFFF, so the
        /// result is 0. If len exceeds buffer.Length, the indexing throws.
        /// </summary>
        public static UInt32 CalcCRC32(byte[] buffer, UInt32 len)
        {
            int width = 8;
            int topBit = 0;
            UInt32 poly = 0x04C11DB7;
            UInt32 remainder = 0xFFFFFFFF;
            UInt32 outputXOR = 0xFFFFFFFF;
            int rem1 = 0;

            for (UInt32 i = 0; i < len; i++)
            {
                byte bData = buffer[i];

                // Reflecting each byte first lets the loop below feed in the byte's least
                // significant bit first while still shifting the remainder to the left.
                bData = (byte)Reflect(bData, (UInt32)width);

                for (int i1 = 0; i1 < width; i1++)
                {
                    // The top bit of the data byte is XORed with the top bit of the remainder;
                    // when they differ, the polynomial is XORed in after the shift. Doing this per
                    // input bit means the message never has to be padded with 32 zero bits.
                    topBit = bData >> (width - 1);
                    topBit &= 0x01;

                    rem1 = (int)(remainder >> 31);
                    rem1 &= 0x01;

                    remainder <<= 1;
                    if ((rem1 ^ topBit) != 0x00)
                    {
                        remainder ^= poly;
                    }

                    remainder &= outputXOR;

                    bData <<= 1;
                }
            }

            remainder &= outputXOR;

            // The final remainder is reflected as a 32-bit value and then XORed with 0xFFFFFFFF.
            return Reflect(remainder, 32) ^ outputXOR;
        }

        #endregion

        //Validate SysFw Version binary file
        private static bool ValidateSysFwVerBinaryFile(ref QSYS_FW_VERSION_DATA FwVerBinaryData)
        {
            // Every check runs even after one fails; the result is the AND of all of them. If an
            // exception occurs, it is logged and the file is invalid.
            bool bValid = true;
            string[] sRevision = new string[2];
            UInt32 Crc32Val = 0;

            try
            {
                //Validate revision
                sRevision[1] = Convert.ToString(FwVerBinaryData.Revision & 0xFFFF);
                // Example: a Revision of 0x00010000 gives sRevision = ["1", "0"], joined as "1.0",
                // which matches. A Revision of 0x00010002 would give "1.2" and fail.
                sRevision[0] = Convert.ToString(FwVerBinaryData.Revision >> 16);

                if (!SYS_FW_VERSION_DATA_REVISION.Equals(string.Join(".", sRevision)))
                {
                    bValid = false;
                }

                //Validate Signature
                byte[] ByteArray = BitConverter.GetBytes(FwVerBinaryData.Signature);

                // BitConverter uses the machine's byte order. On a little-endian host, the field's
                // first byte as stored in the file is therefore the first character compared.
                if (!SYS_FW_VERSION_DATA_SIGNATURE.Equals(Encoding.ASCII.GetString(ByteArray)))
                {
                    bValid = false;
                }

                //calculate Crc32
                Crc32Val = FwVerBinaryData.VersionDataCrc32; //backup crc

                // The check assumes the stored CRC was computed with its own field set to zero, so
                // the field is cleared before the CRC is recomputed over the first VersionDataSize
                // bytes of ToBytes(). VersionDataSize here is the value taken from the file. If it
                // is larger than the array ToBytes() returns, CalcCRC32 throws and the catch marks
                // the file invalid.
                FwVerBinaryData.VersionDataCrc32 = 0;

                if (!Crc32Val.Equals(Program.CalcCRC32(FwVerBinaryData.ToBytes(), FwVerBinaryData.VersionDataSize)))
                {
                    bValid = false;
                }

                // FwVerBinaryData is passed by ref, so without this restore the caller's copy
                // would keep the zeroed field. If an exception occurs it does stay zeroed, but the
                // caller then stops on the false result.
                FwVerBinaryData.VersionDataCrc32 = Crc32Val; //Restore crc
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
                bValid = false;
            }

            return bValid;
        }

        //Get Versions from SysFW Version binary file
        private static bool GetVersionsFromSysFwVerBinaryFile(string sFwVerBinaryFile, ref QSYS_FW_VERSION_DATA FwVerBinaryData)
        {
            bool bResult = true;

            try
            {
                // get input binary file size.
                FwVerBinaryData.VersionDataSize = Convert.ToUInt32(Marshal.SizeOf(typeof(QSYS_FW_VERSION_DATA)));
                //read input binary file into byte array.
                FileStream fileStream = File.Open(sFwVerBinaryFile, FileMode.Open);
                BinaryReader fileReader = new BinaryReader(fileStream);
                // Only Marshal.SizeOf bytes are read. Any bytes in the file after the structure
                // are ignored.
                Byte[] fileData = fileReader.ReadBytes(Convert.ToInt32(FwVerBinaryData.VersionDataSize));
                fileReader.Close();

                // A file shorter than the structure is refused rather than read past its end.
                if (fileData.Length < FwVerBinaryData.VersionDataSize)
                {
                    return false;
                }
                GCHandle handle = GCHandle.Alloc(fileData, GCHandleType.Pinned);

                // The bytes are pinned so that Marshal.PtrToStructure can read them through a
                // fixed address.
                FwVerBinaryData = (QSYS_FW_VERSION_DATA)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(QSYS_FW_VERSION_DATA));
                // The marshalled copy replaces the whole structure, so VersionDataSize now holds
                // the file's own value rather than the size used for reading.
                // ValidateSysFwVerBinaryFile uses that value as the CRC length.
                handle.Free();
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
                bResult = false;
            }

            return bResult;
        }

        //Prepare list of FFS files for SysFW version.
        private static bool GenerateSysFwFFSList(ref List<string> lsFFS, string sGenFFS, List<string> lsPaths, ref GlobalDynamicVariable gDynamicVar)
        {
            // Runs GenFfs once for each FwEntry whose Operation text is not the IGNORE keyword,
            // then once for Metadata.dat. Each output name is recorded in lsFFS in that order,
            // which becomes the order of the [files] list in FVMain.inf. FwEntryListValidationMain
            // must have run first, because it stores each entry's FileGuid used for -g.
            // GenerateSysFwMetaDataFile must also have run, because it writes Metadata.dat.
            string sFFSFileName = null;
            string sSearchPathDir = null;
            string sGuid = null;
            string cmd_str = null;
            string sTmpVal = null;

            try
            {
                foreach (XML_RAW_FWENTRY RawFwentry in gDynamicVar.XmlRawFwEntryList)
                {
                    // The raw XML Operation text is compared, ignoring case, with the IGNORE
                    // keyword taken from dOperationTypeByValue. The numeric value is not used
                    // here.
                    if (!RawFwentry.Operation.Equals(gDynamicVar.dOperationTypeByValue[FWENTRY_OPERATION_TYPE.IGNORE]
                                                        , StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The FFS name is the input name without its last extension: xbl.elf gives
                        // xbl, and a.b.bin gives a.b. A name with no dot makes Substring throw,
                        // and the catch turns that into false.
                        sFFSFileName = RawFwentry.InputBinary.Substring(0, RawFwentry.InputBinary.LastIndexOf("."));

                        //find the path having the file.

                        sSearchPathDir = GetDirPath(RawFwentry, lsPaths);

                        if (sSearchPathDir == null)
                        {
                            Console.WriteLine("ERROR: File {0} cannot be found in any of the search paths.\n", RawFwentry.InputBinary);
                            return false;
                        }

                        // Two entries with the same input base name would write the same FFS file,
                        // so the second one gets its partition name appended. For base xbl and
                        // partition XBL_A, the lowered name xbl_a has xbl removed and the leading
                        // underscore trimmed, leaving a, which gives the file xbl_a.ffs.
                        if (lsFFS.Contains(sFFSFileName + ".ffs"))
                        {
                           //name already used: append the partition name
                           sTmpVal = RawFwentry.UpdatePath.PartitionName.ToLower();
                           sTmpVal = sTmpVal.Replace(sFFSFileName.ToLower(), "").Trim(new char[] { '_' });
                           sFFSFileName = sFFSFileName + "_" + sTmpVal;
                        }
                        // Output FFS names carry no directory, so GenFfs writes them into the
                        // working directory. Both the output and input paths are quoted so that
                        // paths containing spaces stay single arguments.
                        string sInputFile = Path.Combine(sSearchPathDir, RawFwentry.InputBinary);

                        cmd_str = String.Join(" ", "-o", "\"" + sFFSFileName + ".ffs\"",
                            "-t", "EFI_FV_FILETYPE_RAW", "-g", RawFwentry.FileGuid, "-s", "-v", "-i", "\"" + sInputFile + "\"");
                        Console.WriteLine("INFO: Creating ffs file for {0}.", RawFwentry.InputBinary);

                        // ExecuteCommand reports neither the exit code nor errors. Success is
                        // judged later, only by whether each .ffs file exists.
                        ExecuteCommand(sGenFFS, cmd_str);

                        lsFFS.Add(sFFSFileName + ".ffs");
                    }

                }


                // all the FwEntries are processed except SYSFW_VERSION.BIN
                // Now create the ffs file for SYSFW_VERSION.bin, which is same as Metadata.dat file name.

                sFFSFileName = SYS_FW_METADATA_FILE;

                // Metadata.dat becomes Metadata.ffs. GenFfs reads Metadata.dat from the working
                // directory, where GenerateSysFwMetaDataFile wrote it.
                sFFSFileName = sFFSFileName.Substring(0, SYS_FW_METADATA_FILE.LastIndexOf("."));

                //SYSFW_VERSION.BIN: FileGuid = "{C7340E65-0D5D-43D6-ABB7-39751D5EC8E7}"
                sGuid = "{C7340E65-0D5D-43D6-ABB7-39751D5EC8E7}";

                // GenFfs is given the GUID without braces, the same form in which the entries'
                // FileGuid values are stored.
                sGuid = sGuid.Trim(new char[] { '{', '}' });

                cmd_str = String.Join(" ", "-o", "\"" + sFFSFileName + ".ffs\"",
                    "-t", "EFI_FV_FILETYPE_RAW", "-g", sGuid, "-s", "-v", "-i", SYS_FW_METADATA_FILE);

                // create FFS file for Metadata.dat
                Console.WriteLine("INFO: Creating ffs file for {0}.", SYS_FW_METADATA_FILE);

                ExecuteCommand(sGenFFS, cmd_str);

                lsFFS.Add(sFFSFileName + ".ffs");

                // Make sure all FFS files exist
                foreach (string a_ffs in lsFFS)
                {
                    // The check covers every file in the list, including any that were added
                    // before this method was called.
                    FileInfo fInfo = new FileInfo(a_ffs);
                    if (!fInfo.Exists)
                    {
                        Console.WriteLine("ERROR: Failure locating {0} file to create FV.", a_ffs);
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
                return false;
            }

            return true;
        }


        private static bool GenerateFV(string sOutputFileName, ref List<string> lsFFS, string sGenFV)
        {
            // Writes FVMain.inf listing lsFFS, runs GenFv on it, and judges the result only by
            // whether sOutputFileName exists afterwards. FVMain.inf is then deleted whatever the
            // outcome, and any error while deleting it is ignored.
            bool bResult = false;

            // create the FVMain.inf file.
            bResult = GenerateFVMainFile(lsFFS);
            if (!bResult)
            {
                Console.WriteLine("ERROR: Failure creating {0} file.", FV_MAIN_INF_NAME);
                return false;
            }

            // call GenFV with appropriate arguements.
            string cmd_str = string.Join(" ", "-o", "\"" + sOutputFileName + "\"", "-i", FV_MAIN_INF_NAME, "-v");
            // The output path is quoted, but the INF is passed by its bare name. The child process
            // inherits this process's working directory, which is where the INF was written.
            ExecuteCommand(sGenFV, cmd_str);

            // check if output file exists or not.
            FileInfo outFile = new FileInfo(sOutputFileName);
            if (!outFile.Exists)
                bResult = false;
            else
                bResult = true;

            // delete fvmain file.
            try
            {
                FileInfo mainInfFile = new FileInfo(FV_MAIN_INF_NAME);
                mainInfFile.Delete();
            }
            catch
            { }

            return bResult;
        }

        //Generate Metadata fle.
        private static bool GenerateSysFwMetaDataFile(QSYS_FW_VERSION_DATA FwVerBinaryData, string sBreakingChangeNumber, ref GlobalDynamicVariable gDynamicVar)
        {
            // Writes Metadata.dat as one header followed by EntryCount fixed-size records, one for
            // each entry in QpayloadFwEntryList, in list order. IGNORE entries never reach that
            // list. The method returns false on a version check failure or on any exception.
            QPAYLOAD_METADATA_HEADER SysFwMetaData;
            int iOneMetadataEntrySize = 0;

            try
            {
                // Equal versions pass. Only a current version below the lowest supported one is
                // refused, for example FwVersion 5 with LowestSupportedFwVersion 6.
                if (FwVerBinaryData.FwVersion < FwVerBinaryData.LowestSupportedFwVersion)
                {
                    Console.WriteLine("ERROR: Lowest Firmware version value is greater than or equal to current firmware version value.\n");
                    return false;
                }

                // The old file is deleted first because FileMode.CreateNew, used below, throws
                // when the file already exists.
                if (File.Exists(SYS_FW_METADATA_FILE))
                {
                    try
                    {
                        File.Delete(SYS_FW_METADATA_FILE);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: Failure deleting metadata file(error:{0}).\n", e.Message);
                        return false;
                    }

                }

                //Constant parameters
                SysFwMetaData.Signature1 = SYS_FW_METADATA_HEADER_SIGNATURE1;
                SysFwMetaData.Signature2 = SYS_FW_METADATA_HEADER_SIGNATURE2;
                SysFwMetaData.Revision = SYS_FW_METADATA_HEADER_REVISION;

                iOneMetadataEntrySize = Marshal.SizeOf(typeof(QPAYLOAD_METADATA_FWENTRY));

                // Size is the marshalled header size minus the 16 bytes listed in the trailing
                // comment. For example, a 48-byte header would record 32.
                SysFwMetaData.Size = Convert.ToUInt32((Marshal.SizeOf(typeof(QPAYLOAD_METADATA_HEADER)) - 16)); //Signature1 & 2, Size, Reserved

                //Variable parameters
                SysFwMetaData.FirmwareVersion = FwVerBinaryData.FwVersion;

                SysFwMetaData.LowestSupportedVersion = FwVerBinaryData.LowestSupportedFwVersion;

                // The value reaching here has already passed the digits-only regex in
                // ParseInputXml. Convert.ToUInt32 still throws on values above uint.MaxValue, and
                // that exception is caught below.
                SysFwMetaData.BreakingChangeNumber = Convert.ToUInt32(sBreakingChangeNumber);

                SysFwMetaData.Reserved1 = 0;
                SysFwMetaData.Reserved2 = 0;

                // EntryCount is taken from the validated list, so it equals the number of records
                // the loop below writes.
                SysFwMetaData.EntryCount = Convert.ToUInt32(gDynamicVar.QpayloadFwEntryList.Count);

                // The file is created in the working directory. GenerateSysFwFFSList later passes
                // it to GenFfs by the same bare name.
                FileStream fileStream = new FileStream(SYS_FW_METADATA_FILE, FileMode.CreateNew);
                BinaryWriter fileWriter = new BinaryWriter(fileStream);

                // The header is serialized by its own ToBytes. Each entry, by contrast, is
                // marshalled through unmanaged memory, so its fixed-size fields are laid out as
                // declared for interop.
                fileWriter.Write(SysFwMetaData.ToBytes());

                foreach (QPAYLOAD_METADATA_FWENTRY item in gDynamicVar.QpayloadFwEntryList)
                {
                    // Each record gets its own unmanaged buffer of the marshalled size. The
                    // finally block frees it whether or not the write succeeds.
                    IntPtr Ptr = Marshal.AllocHGlobal(iOneMetadataEntrySize);
                    byte[] bytes = new byte[iOneMetadataEntrySize];

                    try
                    {
                        // cleared first, as a null array field is not written
                        Marshal.Copy(bytes, 0, Ptr, bytes.Length);
                        Marshal.StructureToPtr(item, Ptr, false);

                        // The bytes laid out by the marshaller are copied back into the managed
                        // array and written to the file as one record.
                        Marshal.Copy(Ptr, bytes, 0, bytes.Length);

                        fileWriter.Write(bytes);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: Exception in foreach loop (error:{0}).\n", e.Message);
                        // Closing the BinaryWriter also closes the FileStream beneath it.
                        fileWriter.Close();
                        return false;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(Ptr);
                    }

                }

                fileWriter.Close();
                fileStream.Close();

                return true;

            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: Exception in GenerateSysFwMetaDataFile (error:{0}).\n", e.Message);
            }

            return false;
        }

        // generate FVMaininfo file
        private static bool GenerateFVMainFile(List<string> lsFFsFiles)
        {
            // Writes the INF that GenFv reads: fixed [options] and [attributes] sections, then one
            // EFI_FILE_NAME line for each FFS file, in list order. An empty list yields an empty
            // [files] section.
            FileInfo fMainInfo = new FileInfo(FV_MAIN_INF_NAME);
            if (fMainInfo.Exists)
                fMainInfo.Delete();

            StreamWriter writer;
            try
            {
                writer = new StreamWriter(FV_MAIN_INF_NAME, false);
            }
            catch // some problem opening/creating the file.
            {
                Console.WriteLine("Error creating {0} file.", FV_MAIN_INF_NAME);
                return false;
            }

            // write the FvMain.inf file.
            writer.WriteLine("[options]");
            // These option and attribute lines are written verbatim for every volume. Only the
            // [files] section depends on the input.
            writer.WriteLine("EFI_BLOCK_SIZE  = 0x40");
            writer.WriteLine("EFI_NUM_BLOCKS   =  0x0");
            writer.WriteLine("[attributes]");
            writer.WriteLine("EFI_ERASE_POLARITY   =  1");
            writer.WriteLine("EFI_WRITE_ENABLED_CAP = TRUE");
            writer.WriteLine("EFI_READ_ENABLED_CAP = TRUE");
            writer.WriteLine("EFI_READ_LOCK_STATUS = TRUE");
            writer.WriteLine("EFI_WRITE_STATUS = TRUE");
            writer.WriteLine("EFI_READ_DISABLED_CAP = TRUE");
            writer.WriteLine("EFI_WRITE_LOCK_STATUS = TRUE");
            writer.WriteLine("EFI_LOCK_CAP = TRUE");
            writer.WriteLine("EFI_LOCK_STATUS = TRUE");
            writer.WriteLine("EFI_ERASE_POLARITY = 1");
            writer.WriteLine("EFI_MEMORY_MAPPED = TRUE");
            writer.WriteLine("EFI_READ_LOCK_CAP = TRUE");
            writer.WriteLine("EFI_WRITE_DISABLED_CAP = TRUE");
            writer.WriteLine("EFI_READ_STATUS = TRUE");
            writer.WriteLine("EFI_WRITE_LOCK_CAP = TRUE");
            writer.WriteLine("EFI_STICKY_WRITE = TRUE");
            writer.WriteLine("EFI_FVB2_ALIGNMENT_8 = TRUE");
            writer.WriteLine("[files]");
            foreach (string str in lsFFsFiles)
            {
                // Names are written exactly as stored, which means relative to the working
                // directory where the FFS files were created.
                writer.WriteLine("EFI_FILE_NAME = " + str);
            }
            writer.Close();
            return true;
        }

        // remove files
        private static void RemoveFiles(List<string> lsFiles)
        {
            // Each file is handled on its own: a missing file is skipped, and a failure to delete
            // one is ignored so that the remaining files are still tried.
            foreach (string str in lsFiles)
            {
                try
                {
                    FileInfo fTmp = new FileInfo(str);
                    if (fTmp.Exists)
                        fTmp.Delete();
                }
                catch
                { }
            }
        }

        // get the path containting a file
        private static string GetDirPath(XML_RAW_FWENTRY RawFwentry, List<string> lsSearchPaths)
        {
            // The entry's own InputPath is tried first, then each search path in command-line
            // order. The first directory that holds InputBinary is returned, or null when none
            // does, which GenerateSysFwFFSList treats as an error. Only a hit on InputPath is
            // logged.
            FileInfo fTmp = new FileInfo(RawFwentry.InputPath + Path.DirectorySeparatorChar + RawFwentry.InputBinary);
            if (fTmp.Exists)
            {
                Console.WriteLine("INFO: File {0} found at {1}.", RawFwentry.InputBinary, RawFwentry.InputPath);
                return RawFwentry.InputPath;
            }

            foreach (string str in lsSearchPaths)
            {
                fTmp = new FileInfo(str + Path.DirectorySeparatorChar + RawFwentry.InputBinary);
                if (fTmp.Exists)
                    return str;
            }

            return null;
        }

        // get the executable name for given file list and pattern
        private static string GetExeName(List<string> lsFiles, string sPattern)
        {
            // Returns the first name, in list order, that contains sPattern ignoring case, or
            // null. Main treats null as a missing tool.
            foreach (string str in lsFiles)
            {
                if (str.IndexOf(sPattern, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return str;
                }
            }
            return null;
        }

        // get only the file name portion of a file.
        private static string GetFileNameOnly(string sFile)
        {
            // Both branches look for a dot: after the last backslash when there is one, otherwise
            // anywhere in the name. If no dot is found there, IndexOf returns -1 and Substring
            // throws ArgumentOutOfRangeException.
            if (sFile.IndexOf("\\") != -1)
                return sFile.Substring(sFile.LastIndexOf("\\") + 1, sFile.IndexOf(".", sFile.LastIndexOf("\\")) - sFile.LastIndexOf("\\"));
            else
                return sFile.Substring(0, sFile.IndexOf("."));
        }

        // execute an external tool
        private static void ExecuteCommand(string sExecutable, string sArguments)
        {
            try
            {
                // The executable path is resolved against the working directory, where
                // ReGenerateAllExecutables wrote the tools. The child process inherits this
                // process's working directory, so its relative input and output names resolve
                // there as well.
                ProcessStartInfo ProcessInfo = new ProcessStartInfo(Path.GetFullPath(sExecutable), sArguments);
                ProcessInfo.RedirectStandardOutput = true;
                ProcessInfo.RedirectStandardError = true;
                // UseShellExecute must be false for standard output and standard error to be
                // redirected.
                ProcessInfo.UseShellExecute = false;
                ProcessInfo.CreateNoWindow = true;

                Process Process = new Process();
                Process.StartInfo = ProcessInfo;

                Process.Start();
                // standard error is read and dropped, so that a full pipe cannot block the tool
                Process.BeginErrorReadLine();

                // ReadToEnd returns only when the tool closes its standard output, which is
                // normally when it exits, so this call is what waits for the tool to finish. The
                // exit code is never read.
                Console.WriteLine(Process.StandardOutput.ReadToEnd());
            }
            catch
            {
                // Failures to start, such as a missing executable, are printed and swallowed.
                // Callers then find the expected output file missing.
                Console.WriteLine("Exception running DOS command.\n");
            }

        }

        // extract embedded executable and regenerate the executables.
        private static List<string> ReGenerateAllExecutables()
        {
            // List to hold all the executable file names.
            List<string> lsAllExecutable = new List<string>();

            // First extract all the embedded executables.
            Assembly ExecAssembly = Assembly.GetExecutingAssembly();
            // Every manifest resource, not only executables, is written to a file named exactly
            // like the resource in the working directory. Each name is also added to the returned
            // list, which Main deletes at the end.
            foreach (string resName in ExecAssembly.GetManifestResourceNames())
            {
                lsAllExecutable.Add(resName);

                FileInfo fInfo = new FileInfo(resName);
                // An existing file is deleted first because OpenWrite does not truncate. Without
                // the delete, a shorter new copy would keep the old file's trailing bytes.
                if (fInfo.Exists)
                    fInfo.Delete();

                FileStream outStream = fInfo.OpenWrite();
                Stream inStream = ExecAssembly.GetManifestResourceStream(resName);
                byte[] dataBlock = new byte[EXECUTABLE_BLOCK_SIZE];
                int bytesRead;

                // Copies in EXECUTABLE_BLOCK_SIZE chunks, writing only the bytesRead that Read
                // actually returned, until Read returns 0 at the end of the stream.
                while ((bytesRead = inStream.Read(dataBlock, 0, EXECUTABLE_BLOCK_SIZE)) > 0)
                    outStream.Write(dataBlock, 0, bytesRead);

                outStream.Close();
                inStream.Close();
            }

            return lsAllExecutable;
        }

        //Process all steps for SysFw
        private static bool ProcessSysFwFFSCreation(string sXMLFileName, string sFwVerBinaryFile, string sGenFFS,
                                                    string sBreakingChangeNumber, ref QSYS_FW_VERSION_DATA FwVerBinaryData,
                                                    ref List<string> lsFFS, ref List<string> lsPaths, ref GlobalDynamicVariable gDynamicVar)
        {
            // The steps must run in this order. First the version binary is read and checked.
            // ParseInputXml then fills gDynamicVar and the breaking change number.
            // FwEntryListValidationMain builds the metadata list and gives every raw entry its
            // FileGuid. GenerateSysFwMetaDataFile writes Metadata.dat from those results, and
            // GenerateSysFwFFSList needs both the GUIDs and that file. Each failing step prints
            // its own message and the method returns false at once.
            try
            {
                // Validate input file existence.
                if (!File.Exists(sFwVerBinaryFile))
                {
                    Console.WriteLine("ERROR: Invalid SYSFW_VERSION.BIN file, please check the input file provided.\n");
                    return false;
                }

                //Get all version from SysFw Version binary file.
                if (!GetVersionsFromSysFwVerBinaryFile(sFwVerBinaryFile, ref FwVerBinaryData))
                {
                    Console.WriteLine("ERROR: Error parsing SYSFW_VERSION.BIN file.");
                    return false;
                }

                //Validate SysFw Version binary file
                if (!ValidateSysFwVerBinaryFile(ref FwVerBinaryData))
                {
                    Console.WriteLine("ERROR: Wrong SYSFW_VERSION.BIN file is supplied");
                    return false;
                }

                // Parse the input XMl build global dynamic variables and firmware listes
                if (!ParseInputXml(sXMLFileName, ref sBreakingChangeNumber, ref gDynamicVar))
                {
                    Console.WriteLine("ERROR: Error parsing XML file.");
                    return false;
                }

                // Check firmware validity
                if (!FwEntryListValidationMain(ref gDynamicVar))
                {
                    Console.WriteLine("ERROR: Error validating XML file.");
                    return false;
                }


                //Generate Sysfw Metadata file, "Metadata.dat" is the production name.
                if (!GenerateSysFwMetaDataFile(FwVerBinaryData, sBreakingChangeNumber, ref gDynamicVar))
                {
                    Console.WriteLine("ERROR: Failure creating metadata file. Aborting...\n");
                    return false;
                }

                //Generate FFS List.
                if (!GenerateSysFwFFSList(ref lsFFS, sGenFFS, lsPaths, ref gDynamicVar))
                {
                    Console.WriteLine("ERROR: Error Generating FFS files.");
                    return false;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
            }

            return true;
        }


        // process all steps for EcFw.
        private static bool ProcessEcFwFFSCreation(string sEcFwFileName, string sGenFFS,
                                                   ref List<string> lsFFS, ref UInt32 FwVersion, ref UInt32 LowestSupportedFwVersion)
        {
            // Only delegates to GenerateFFSForEcFw. The EC_FW path reads no XML, builds no
            // metadata and uses no version file.
            try
            {
                // Generate FFS for EC Fw
                if (!GenerateFFSForEcFw(ref lsFFS, sGenFFS, sEcFwFileName))
                {
                    Console.WriteLine("Generating FFS file for EC FW failed.\n");
                    return false;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
            }

            return true;
        }

        //Prepare FFS file for EC FW.
        private static bool GenerateFFSForEcFw(ref List<string> lsFFS, string sGenFFS, string sEcFwFileName)
        {
            // The EC image always becomes EC_FW.ffs in the working directory, with the fixed GUID
            // below; the braces are removed before the GUID is passed to GenFfs.
            string sFFSFileName = "EC_FW";
            string cmd_str = null;
            string sGuid = null;

            sGuid = "{4DC8BBB0-D3F6-4407-B46B-4B729F606DC0}";
            sGuid = sGuid.Trim(new char[] { '{', '}' });

            cmd_str = String.Join(" ", "-o", sFFSFileName + ".ffs",
                                       "-t", "EFI_FV_FILETYPE_RAW", "-g", sGuid, "-s", "-v", "-i", "\"" + sEcFwFileName + "\"");

            try
            {
                Console.WriteLine("INFO: Creating FFS file for {0}.", sEcFwFileName);

                ExecuteCommand(sGenFFS, cmd_str);

                lsFFS.Add(sFFSFileName + ".ffs");

                // Make sure all FFS files exist
                foreach (string a_ffs in lsFFS)
                {
                    // As in the SYS_FW path, the existence of each listed file is the only sign
                    // that GenFfs succeeded.
                    FileInfo fInfo = new FileInfo(a_ffs);
                    if (!fInfo.Exists)
                    {
                        Console.WriteLine("ERROR: Failure locating {0} file to create FV.", a_ffs);
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception Message = {0}", e.Message);
            }

            return true;
        }

        #region "FwEntryValidation"

        // print command line help
        public static void PrintHelp()
        {
            // Printed after an argument error. It shows the two argument layouts that Main parses.
            Console.WriteLine("<======== FvCreator.exe Usage ======>\n");
            Console.WriteLine("[For System Firmware FV Creation]        FVCreator.exe <output FV file> -FvType SYS_FW <input xml file with binary & guid combinations> <SysFwVersionBinaryFile> <Binary Search Path 1> <Binary Search Path 2> ...\n");
            Console.WriteLine("[For EC Device Firmware FV Creatiion]    FVCreator.exe <output FV file> -FvType EC_FW <EC Firmware Binary path>");
        }

        //Paition fields checking
        private static bool PartitionFieldsChecking(ref XML_RAW_FWENTRY RawFwentry, ref XML_RAW_FWENTRY_DEVICE_PATH RawDevPath, ref FWENTRY_DEVICE_PATH MetaDataDevPath)
        {
            // A partition target needs the input name plus the disk type, partition name and
            // partition type GUID. A null value means the tag was absent from the XML. A tag that
            // is present but empty yields an empty string and passes these checks. When this
            // method is called for the backup path, the InputBinary check still looks at the entry
            // itself.
            if (RawFwentry.InputBinary == null)
            {
                Console.WriteLine("Empty <InputBinary> tag is not allowed partition operation");
                return false;
            }
            if (RawDevPath.DiskType == null)
            {
                Console.WriteLine("Empty <DiskType> tag is not allowed on partition operation");
                return false;
            }
            if (RawDevPath.PartitionName == null)
            {
                Console.WriteLine("Empty <PartitionName> tag is not allowed on partition operation");
                return false;
            }
            if (RawDevPath.PartitionTypeGUID == null)
            {
                Console.WriteLine("Empty <PartitionTypeGuidName> tag is not allowed on partition operation");
                return false;
            }

            return true;
        }

        //FAT fields checking
        private static bool FatFieldsChecking(ref XML_RAW_FWENTRY RawFwentry, ref XML_RAW_FWENTRY_DEVICE_PATH RawDevPath, ref FWENTRY_DEVICE_PATH MetaDataDevPath)
        {
            // A FAT file target needs the input name, the disk type, a file name, and at least one
            // of the partition name or the partition type GUID.
            if (RawFwentry.InputBinary == null)
            {
                Console.WriteLine("Empty <InputBinary> tag is not allowed FAT file operation");
                return false;
            }

            if (RawDevPath.DiskType == null)
            {
                Console.WriteLine("Empty <DiskType> tag is not allowed on FAT file operation");
                return false;
            }

            if (RawDevPath.PartitionName == null && RawDevPath.PartitionTypeGUID == null)
            {
                Console.WriteLine("Enter <PartitionName> or <PartitionTypeGUID > is required for FAT file operation");
                return false;
            }

            if (RawDevPath.FileName == null)
            {
                Console.WriteLine("Empty <FileName> tag is not allowed on FAT file operation");
                return false;
            }

            return true;
        }

        //DPP fields checking
        private static bool DppFieldsChecking(ref XML_RAW_FWENTRY RawFwentry, ref XML_RAW_FWENTRY_DEVICE_PATH RawDevPath, ref FWENTRY_DEVICE_PATH MetaDataDevPath)
        {
            // A DPP target is identified by file name alone, so only InputBinary and FileName are
            // required. Disk type and partition fields are not checked here.
            if (RawFwentry.InputBinary == null)
            {
                Console.WriteLine("Empty <InputBinary> tag is not allowed DPP file operation");
                return false;
            }
            if (RawDevPath.FileName == null)
            {
                Console.WriteLine("Empty <FileName> tag is not allowed on DPP file operation");
                return false;
            }

            return true;
        }

        //FAT print out fields checking
        private static bool DeleteFatFieldsChecking(ref XML_RAW_FWENTRY RawFwentry, ref XML_RAW_FWENTRY_DEVICE_PATH RawDevPath, ref FWENTRY_DEVICE_PATH MetaDataDevPath)
        {
            // Same rules as FatFieldsChecking, but without the InputBinary requirement.
            if (RawDevPath.DiskType == null)
            {
                Console.WriteLine("Empty <DiskType> tag is not allowed on FAT file operation");
                return false;
            }
            if (RawDevPath.PartitionName == null && RawDevPath.PartitionTypeGUID == null)
            {
                Console.WriteLine("Empty <PartitionName> or <PartitionTypeGUID > is not allowed on FAT file operation");
                return false;
            }
            if (RawDevPath.FileName == null)
            {
                Console.WriteLine("Empty <FileName> tag is not allowed on FAT file operation");
                return false;
            }
            return true;
        }

        //DeletePaition
        private static bool DeletePartitionFieldsChecking(ref XML_RAW_FWENTRY RawFwentry, ref XML_RAW_FWENTRY_DEVICE_PATH RawDevPath, ref FWENTRY_DEVICE_PATH MetaDataDevPath)
        {
            // Same rules as PartitionFieldsChecking, but without the InputBinary requirement.
            if (RawDevPath.DiskType == null)
            {
                Console.WriteLine("Empty <DiskType> tag is not allowed partition operation");
                return false;
            }
            if (RawDevPath.PartitionName == null)
            {
                Console.WriteLine("Empty <PartitionName> is not allowed partition operation");
                return false;
            }
            if (RawDevPath.PartitionTypeGUID == null)
            {
                Console.WriteLine("Empty <PartitionTypeGUID> tag is not allowed partition operation");
                return false;
            }

            return true;
        }

        //can make argument simple(XML_RAW_FWENTRY RawFwentry ), but make it clear to see.
        private static XML_RAW_FWENTRY FindXmlRawFwEntryNode(ref QPAYLOAD_METADATA_FWENTRY MetaDataFwEntry, ref GlobalDynamicVariable gDynamicVar)
        {
            // Scans every raw entry and keeps the last one whose FileGuid text equals the metadata
            // GUID's default string form. Case is ignored because Guid.ToString gives lower-case
            // hex. When nothing matches, the freshly created empty entry is returned.
            XML_RAW_FWENTRY RawFwentry = new XML_RAW_FWENTRY();

            foreach (XML_RAW_FWENTRY item in gDynamicVar.XmlRawFwEntryList)
            {
                if (item.FileGuid.ToLower().Equals(MetaDataFwEntry.FileGuid.ToString().ToLower()))
                {
                    RawFwentry = item;
                }
            }

            return RawFwentry;
        }

        // can make coding simple(XML_RAW_FWENTRY RawFwentry, QPAYLOAD_METADATA_FWENTRY MetaDataFwentry ), but make it clear to see.
        private static bool FwEntryFieldsValueChecking(ref XML_RAW_FWENTRY RawFwentry, ref QPAYLOAD_METADATA_FWENTRY MetaDataFwentry,
                                                       ref GlobalDynamicVariable gDynamicVar)
        {

            // Translates one entry's raw text fields into MetaDataFwentry. Enum-like tags are
            // upper-cased and looked up in the gDynamicVar tables, strings are length-checked and
            // copied into fixed char arrays, and GUID text is parsed. A null field means the tag
            // was absent and leaves the metadata field as created. Fields are checked one at a
            // time here; which combinations are allowed is checked by
            // FwEntryFieldsCombinationChecking.
            string PartitionTypeGuid = null;

            //Operation
            if (RawFwentry.Operation != null)
            {
                // The lookup key is the upper-cased text, so lower-case XML values match
                // upper-case table keys. Text that is not in the table fails the entry.
                if (gDynamicVar.dOperationTypeByString.ContainsKey(RawFwentry.Operation.ToUpper()))
                {
                    MetaDataFwentry.Operation = (UInt32)gDynamicVar.dOperationTypeByString[RawFwentry.Operation.ToUpper()];
                }
                else
                {
                    Console.WriteLine("Operation " + RawFwentry.Operation + " is not recognized");
                    return false;
                }
            }

            //UpdateType
            if (RawFwentry.UpdateType != null)
            {
                if (gDynamicVar.dUpdateTypeByString.ContainsKey(RawFwentry.UpdateType.ToUpper()))
                {
                    MetaDataFwentry.UpdateType = (UInt32)gDynamicVar.dUpdateTypeByString[RawFwentry.UpdateType.ToUpper()];

                    // FAT_FILE is refused as an update type at this point, before any combination
                    // rule is applied.
                    if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.FAT_FILE)
                    {
                        Console.WriteLine("ERROR: <UpdateType> is not supported for FAT_FILE");
                        return false;
                    }
                }
                else
                {
                    Console.WriteLine("<UpdateType> " + RawFwentry.UpdateType + " is not recognized");
                    return false;
                }
            }

            //BackupType
            if (RawFwentry.BackupType != null)
            {
                if (gDynamicVar.dBackupTypeByString.ContainsKey(RawFwentry.BackupType.ToUpper()))
                {
                    MetaDataFwentry.BackupType = (UInt32)gDynamicVar.dBackupTypeByString[RawFwentry.BackupType.ToUpper()];

                    if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.FAT_FILE)
                    {
                        Console.WriteLine("ERROR: <BackupType> is not supported for FAT_FILE");
                        return false;
                    }
                }
                else
                {
                    Console.WriteLine("<BackupType> " + RawFwentry.BackupType + " is not recognized");
                    return false;
                }
            }

            // isMatchIdentifierInXML is set when any FwEntry has a MatchIdentifier tag, and only
            // then does FwEntryListValidationMain allocate the 36-char array that this copy writes
            // into. The text fills the array from index 0 and the rest stays zero; for example, A1
            // leaves 34 trailing zeros.
            if (gDynamicVar.isMatchIdentifierInXML)
            {
                if (RawFwentry.MatchIdentifier != null)
                {
                    if (RawFwentry.MatchIdentifier.Length > 36)
                    {
                        Console.WriteLine("Error: More than " + 36.ToString() + " characters found in <MatchIdentifier> ");
                        return false;
                    }
                    else
                    {
                        RawFwentry.MatchIdentifier.CopyTo(0, MetaDataFwentry.MatchIdentifier, 0, RawFwentry.MatchIdentifier.Length);
                    }
                }
            }

            // Revision depends on the whole XML. If any entry has a BinaryType, entries that have
            // one are written as revision 2, and entries without one keep the Revision they were
            // created with. If no entry has one, every entry is written as revision 1.
            if (gDynamicVar.isBinaryTypeInXML)
            {
                if (RawFwentry.BinaryType != null)
                {
                    MetaDataFwentry.Revision = SYS_FW_METADATA_REVISION_V2;

                    if (gDynamicVar.dBinaryTypeByString.ContainsKey(RawFwentry.BinaryType.ToUpper()))
                    {
                        MetaDataFwentry.BinaryType = (UInt32)gDynamicVar.dBinaryTypeByString[RawFwentry.BinaryType.ToUpper()];
                    }
                    else
                    {
                        Console.WriteLine("BinaryType " + RawFwentry.BinaryType + " is not recognized");
                        return false;
                    }
                }
            } else
            {
                MetaDataFwentry.Revision = SYS_FW_METADATA_REVISION;
                Console.WriteLine("BinaryType is not present in the XML\n");
            }

            // Anti-rollback images are allowed only together with a BinaryType. Any BinaryType tag
            // sets isBinaryTypeInXML, so an entry that reaches this point with one has already had
            // MetaDataFwentry.BinaryType mapped above.
            if (RawFwentry.ARValidation.Images != null)
            {
                if (RawFwentry.BinaryType == null)
                {
                    Console.WriteLine("ERROR: BinaryType is MANDATORY for FwEntries with ARValidationType\n");
                    return false;
                }

                int arrayLength = RawFwentry.ARValidation.Images.Length;

                // An entry may have at most two images, and at most one when its binary type is
                // RAW.
                if (arrayLength > 2)
                {
                    Console.WriteLine("ERROR: More than " + 2.ToString() + " images found ");
                    return false;
                }

                if (MetaDataFwentry.ARValidation.Images == null)
                {
                    // The metadata image array is sized to the XML image count, which is one or
                    // two at this point because an ARValidation with no Image children leaves
                    // Images null.
                    MetaDataFwentry.ARValidation = new FWENTRY_ARVALIDATION(arrayLength);
                }

                if (MetaDataFwentry.BinaryType == (UInt32)FWENTRY_BINARY_TYPE.RAW && arrayLength > 1)
                {
                    Console.WriteLine("ERROR: More than 1 image found for RAW FwEntry");
                    return false;
                }

                for (int i = 0; i < arrayLength; i++)
                {
                    XML_RAW_FWENTRY_IMAGE RawArImage = RawFwentry.ARValidation.Images[i];

                    // A FAT image must name its file, and the name must fit the 255-char array. A
                    // RAW image either omits FileName or repeats the entry's InputBinary; for
                    // example, with InputBinary xbl.elf, FileName xbl.elf is accepted but xbl.mbn
                    // is not.
                    if (MetaDataFwentry.BinaryType == (UInt32)FWENTRY_BINARY_TYPE.FAT)
                    {
                        if (RawArImage.FileName == null)
                        {
                            Console.WriteLine("ERROR: FileName is null for image " + RawFwentry.InputBinary);
                            return false;
                        }

                        if (RawArImage.FileName.Length > 255)
                        {
                            Console.WriteLine("ERROR: More than " + 255.ToString() + " characters found in <FileName>");
                            return false;
                        }
                    }
                    else if (MetaDataFwentry.BinaryType == (UInt32)FWENTRY_BINARY_TYPE.RAW)
                    {
                        if ((RawArImage.FileName != null) &&
                            RawArImage.FileName.Length < 255 &&
                            RawArImage.FileName != RawFwentry.InputBinary)
                        {
                            Console.WriteLine("ARValidation FileName should be same as InputBinary name for RAW FwEntry");
                            return false;
                        }
                    }

                    // ARValidationType is required for every image and must fit the 36-char array
                    // it is copied into.
                    if (RawArImage.ARValidationType == null || RawArImage.ARValidationType.Length == 0)
                    {
                        Console.WriteLine("ERROR: ARValidationType is null for image " + RawArImage.FileName);
                        return false;
                    }

                    if (RawArImage.ARValidationType.Length > 36)
                    {
                        Console.WriteLine("ERROR: More than " + 36.ToString() + " characters found in <ARValidationType>");
                        return false;
                    }

                    // Each image gets fresh zero-filled arrays, so the copied text is followed by
                    // zeros up to the fixed length.
                    MetaDataFwentry.ARValidation.Images[i] = new FWENTRY_IMAGE();
                    MetaDataFwentry.ARValidation.Images[i].FileName = new char[255];
                    MetaDataFwentry.ARValidation.Images[i].ARValidationType = new char[36];

                    if (RawArImage.FileName != null)
                    {
                        RawArImage.FileName.CopyTo(0, MetaDataFwentry.ARValidation.Images[i].FileName, 0, RawArImage.FileName.Length);
                    }
                    RawArImage.ARValidationType.CopyTo(0, MetaDataFwentry.ARValidation.Images[i].ARValidationType, 0, RawArImage.ARValidationType.Length);
                }
            }

            //update or destination path
            if (RawFwentry.UpdatePath.DiskType != null)
            {
                // The update path is checked field by field. The disk type must be a known name.
                // The partition name must be at most 36 chars and must not be the reserved
                // SYSFW_VERSION (an exact, case-sensitive match). The partition type GUID must
                // parse, and the file name must be at most 255 chars. The char arrays copied into
                // come from the FWENTRY_DEVICE_PATH constructor.
                if (gDynamicVar.dDiskTypeByString.ContainsKey(RawFwentry.UpdatePath.DiskType.ToUpper()))
                {
                    MetaDataFwentry.UpdatePath.DiskType = (UInt32)gDynamicVar.dDiskTypeByString[RawFwentry.UpdatePath.DiskType.ToUpper()];
                }
                else
                {
                    Console.WriteLine("Dest <DiskType> " + RawFwentry.UpdatePath.DiskType + " is not recognized");
                    return false;
                }
            }
            if (RawFwentry.UpdatePath.PartitionName != null)
            {
                if (RawFwentry.UpdatePath.PartitionName.Length > 36)
                {
                    Console.WriteLine("Error: More than " + 36.ToString() + " characters found in <PartitionName> ");
                    return false;
                }

                if (RawFwentry.UpdatePath.PartitionName == "SYSFW_VERSION")
                {
                    Console.WriteLine("Error: Partition name SYSFW_VERSION is not allowed, Otherwise version conflict will occur when different binary is used");
                    return false;
                }
                else
                {
                    RawFwentry.UpdatePath.PartitionName.CopyTo(0, MetaDataFwentry.UpdatePath.PartitionName, 0, RawFwentry.UpdatePath.PartitionName.Length);
                }
            }
            if (RawFwentry.UpdatePath.PartitionTypeGUID != null)
            {
                // Braces are stripped so that both the {GUID} and the bare form parse. A tag that
                // is empty, or holds only braces, leaves PartitionTypeGUID as created. Text that
                // Guid cannot parse throws and is reported as a failure.
                PartitionTypeGuid = RawFwentry.UpdatePath.PartitionTypeGUID.Trim(new char[] { '{', '}' });
                if (!PartitionTypeGuid.Equals("", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        MetaDataFwentry.UpdatePath.PartitionTypeGUID = new Guid(PartitionTypeGuid);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: Failure creating partitionTypeGuid(error:{0}).\n", e.Message);
                        return false;
                    }
                }
            }
            if (RawFwentry.UpdatePath.FileName != null)
            {
                if (RawFwentry.UpdatePath.FileName.Length > 255)
                {
                    Console.WriteLine("Error: More than " + 255.ToString() + " characters found in <FileName> ");
                    return false;
                }
                else
                {
                    RawFwentry.UpdatePath.FileName.CopyTo(0, MetaDataFwentry.UpdatePath.FileName, 0, RawFwentry.UpdatePath.FileName.Length);
                }
            }

            //backup path
            if (RawFwentry.BackupPath.DiskType != null)
            {
                // The backup path goes through the same checks as the update path, with the same
                // length limits and the same reserved partition name.
                if (gDynamicVar.dDiskTypeByString.ContainsKey(RawFwentry.BackupPath.DiskType.ToUpper()))
                {
                    MetaDataFwentry.BackupPath.DiskType = (UInt32)gDynamicVar.dDiskTypeByString[RawFwentry.BackupPath.DiskType.ToUpper()];
                }
                else
                {
                    Console.WriteLine("Dest <DiskType> " + RawFwentry.BackupPath.DiskType + " is not recognized");
                    return false;
                }
            }
            if (RawFwentry.BackupPath.PartitionName != null)
            {
                if (RawFwentry.BackupPath.PartitionName.Length > 36)
                {
                    Console.WriteLine("Error: More than " + 36.ToString() + " characters found in <PartitionName> ");
                    return false;
                }

                if (RawFwentry.BackupPath.PartitionName == "SYSFW_VERSION")
                {
                    Console.WriteLine("Error: Partition name SYSFW_VERSION is not allowed, Otherwise version conflict will occur when different binary is used");
                    return false;
                }
                else
                {
                    RawFwentry.BackupPath.PartitionName.CopyTo(0, MetaDataFwentry.BackupPath.PartitionName, 0, RawFwentry.BackupPath.PartitionName.Length);
                }
            }
            if (RawFwentry.BackupPath.PartitionTypeGUID != null)
            {
                PartitionTypeGuid = RawFwentry.BackupPath.PartitionTypeGUID.Trim(new char[] { '{', '}' });
                if (!PartitionTypeGuid.Equals("", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        MetaDataFwentry.BackupPath.PartitionTypeGUID = new Guid(PartitionTypeGuid);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: Failure creating partitionTypeGuid(error:{0}).\n", e.Message);
                        return false;
                    }
                }
            }
            if (RawFwentry.BackupPath.FileName != null)
            {
                if (RawFwentry.BackupPath.FileName.Length > 255)
                {
                    Console.WriteLine("Error: More than " + 255.ToString() + " characters found in <FileName> ");
                    return false;
                }
                else
                {
                    RawFwentry.BackupPath.FileName.CopyTo(0, MetaDataFwentry.BackupPath.FileName, 0, RawFwentry.BackupPath.FileName.Length);
                }
            }

            return true;
        }

        // can make argument simple(XML_RAW_FWENTRY RawFwentry, QPAYLOAD_METADATA_FWENTRY MetaDataFwentry), but make it clear to see.
        private static bool AssignFileGuidForFwEntry(ref XML_RAW_FWENTRY RawFwentry, ref QPAYLOAD_METADATA_FWENTRY MetaDataFwentry, ref GlobalDynamicVariable gDynamicVar)
        {
            // Gives the entry a GUID and stores its text in RawFwentry.FileGuid.
            // GenerateSysFwFFSList passes that text to GenFfs, and FindXmlRawFwEntryNode matches
            // on it. Entries whose update type is FAT_FILE get no GUID and fail.
            string FileGuid = null;

            if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.FAT_FILE)
            {
                return false;
            }

            // DPP entries whose destination file name (upper-cased) is in the predefined table get
            // that fixed GUID. Any other update type, or an unlisted or absent DPP file name, falls
            // through to a new random GUID.
            if ((MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OBVIRO ||
                 MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OEM ||
                 MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_EFI) && RawFwentry.UpdatePath.FileName != null && gDynamicVar.dFileGuidByDestDppItemFile.ContainsKey(RawFwentry.UpdatePath.FileName.ToUpper()))
            {
                // assign predefined GUID
                FileGuid = gDynamicVar.dFileGuidByDestDppItemFile[RawFwentry.UpdatePath.FileName.ToUpper()];

                // Braces are removed so that the stored text has the same brace-less form as
                // generated GUIDs.
                FileGuid = FileGuid.Trim(new char[] { '{', '}' });

                RawFwentry.FileGuid = FileGuid;

                try
                {
                    // The Guid constructor accepts the hyphenated form. Table text it cannot parse
                    // is reported, and the entry fails.
                    MetaDataFwentry.FileGuid = new Guid(FileGuid);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: Failure creating FileGuid(error:{0}).\n", e.Message);
                    return false;
                }
                return true;
            }

            // assigh new GUID to this FwEntry
            try
            {
                // A new random GUID is made on every run, so such entries get a different FFS GUID
                // in each build. The stored text is the lower-case, hyphenated form without
                // braces.
                MetaDataFwentry.FileGuid = System.Guid.NewGuid();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: Failure creating FileGuid(error:{0}).\n", e.Message);
                return false;
            }

            RawFwentry.FileGuid = MetaDataFwentry.FileGuid.ToString();

            return true;
        }

        //Process the all the guarded rules for Fwentry.
        //can make argument simple(XML_RAW_FWENTRY RawFwentry, QPAYLOAD_METADATA_FWENTRY MetaDataFwentry), but make it clear to see.
        private static bool FwEntryFieldsCombinationChecking(ref XML_RAW_FWENTRY RawFwentry, ref QPAYLOAD_METADATA_FWENTRY MetaDataFwentry, ref GlobalDynamicVariable gDynamicVar)
        {
            //Operation = UPDATE
            if (MetaDataFwentry.Operation == (UInt32)FWENTRY_OPERATION_TYPE.UPDATE)
            {
                //UpdateType = BLOCK_IO
                if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.BLOCK_IO)
                {
                    // A BLOCK_IO update needs full partition fields on the update path. It passes
                    // only when the backup is also BLOCK_IO with full partition fields; any other
                    // backup type, FAT_FILE included, ends in false.
                    if (PartitionFieldsChecking(ref RawFwentry, ref RawFwentry.UpdatePath, ref MetaDataFwentry.UpdatePath))
                    {
                        if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.BLOCK_IO)
                        {
                            if (PartitionFieldsChecking(ref RawFwentry, ref RawFwentry.BackupPath, ref MetaDataFwentry.BackupPath))
                            {
                                Console.WriteLine("Firmware entry validated\n");
                                return true;
                            }
                            Console.WriteLine("BackupPath partition validation failed");
                            return false;
                        }
                        else if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.FAT_FILE)
                        {
                            Console.WriteLine("Invalid BackupPath");
                            return false;
                        }
                    }
                    Console.WriteLine("UpdatePath partition validation failed");
                    return false;
                }
                else if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.FAT_FILE)
                {
                    return false;
                }
                else if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OBVIRO)
                {
                    // The three DPP update types share one rule: the update path needs InputBinary
                    // and FileName, and the backup must be BLOCK_IO with full partition fields.
                    if (DppFieldsChecking(ref RawFwentry, ref RawFwentry.UpdatePath, ref MetaDataFwentry.UpdatePath))
                    {
                        if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.FAT_FILE)
                        {
                            return false;
                        }
                        else if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.BLOCK_IO)
                        {
                            if (PartitionFieldsChecking(ref RawFwentry, ref RawFwentry.BackupPath, ref MetaDataFwentry.BackupPath))
                            {
                                Console.WriteLine("Firmware entry validated\n");
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                else if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OEM)
                {
                    if (DppFieldsChecking(ref RawFwentry, ref RawFwentry.UpdatePath, ref MetaDataFwentry.UpdatePath))
                    {
                        if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.FAT_FILE)
                        {
                            return false;
                        }
                        else if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.BLOCK_IO)
                        {
                            if (PartitionFieldsChecking(ref RawFwentry, ref RawFwentry.BackupPath, ref MetaDataFwentry.BackupPath))
                            {
                                Console.WriteLine("Firmware entry validated\n");
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                else if (MetaDataFwentry.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_EFI)
                {
                    if (DppFieldsChecking(ref RawFwentry, ref RawFwentry.UpdatePath, ref MetaDataFwentry.UpdatePath))
                    {
                        if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.FAT_FILE)
                        {
                            return false;
                        }
                        else if (MetaDataFwentry.BackupType == (UInt32)FWENTRY_BACKUP_TYPE.BLOCK_IO)
                        {
                            if (PartitionFieldsChecking(ref RawFwentry, ref RawFwentry.BackupPath, ref MetaDataFwentry.BackupPath))
                            {
                                Console.WriteLine("Firmware entry validated\n");
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                // Any other update value is refused, so an UPDATE entry that passes this method
                // always has a BLOCK_IO backup path.
                return false;

            }
            else if (MetaDataFwentry.Operation == (UInt32)FWENTRY_OPERATION_TYPE.IGNORE)
            {
                // IGNORE entries are accepted without any field checks. They are later left out of
                // the metadata list, but their raw entry is kept.
                return true;
            }

            // Any operation value other than UPDATE or IGNORE is refused.
            return false;

        }

        // validate a FwEntry.
        // can make argument simple(XML_RAW_FWENTRY RawFwentry, QPAYLOAD_METADATA_FWENTRY MetaDataFwentry ), but make it clear to see.
        private static bool FwEntryValidation(ref XML_RAW_FWENTRY RawFwentry, ref QPAYLOAD_METADATA_FWENTRY MetaDataFwentry, ref GlobalDynamicVariable gDynamicVar)
        {
            // first print the FwEntry...
            Console.WriteLine("Validating firmware entry...");
            Console.WriteLine("============================");
            // DeviceFlashType was set from the Metadata node by ParseInputXml.
            Console.WriteLine("               <FlashType>         = " + gDynamicVar.dFlashTypeByValue[gDynamicVar.DeviceFlashType]);
            Console.WriteLine("               <InputBinary>       = " + RawFwentry.InputBinary);
            Console.WriteLine("               <Operation>         = " + RawFwentry.Operation);
            Console.WriteLine("               <UpdateType>        = " + RawFwentry.UpdateType);
            Console.WriteLine("               <BackupType>        = " + RawFwentry.BackupType);

            if (RawFwentry.MatchIdentifier != null)
            {
                Console.WriteLine("               <MatchIdentifier>   = " + RawFwentry.MatchIdentifier);
            }

            if (RawFwentry.BinaryType != null)
            {
                Console.WriteLine("               <BinaryType>        = " + RawFwentry.BinaryType);
            }

            if (RawFwentry.ARValidation.Images != null)
            {
                foreach (XML_RAW_FWENTRY_IMAGE RawArImage in RawFwentry.ARValidation.Images)
                {
                    if (RawArImage.FileName != null) // FileName
                    {
                        Console.WriteLine("  ARValidation <Filename>          = " + RawArImage.FileName);
                    }
                    Console.WriteLine("  ARValidation <ARValidationType>  = " + RawArImage.ARValidationType);
                }
            }

            Console.WriteLine("  DestPath     <DiskType>          = " + RawFwentry.UpdatePath.DiskType);
            Console.WriteLine("  DestPath     <PartitionName>     = " + RawFwentry.UpdatePath.PartitionName);
            Console.WriteLine("  DestPath     <PartitionTypeGuid> = " + RawFwentry.UpdatePath.PartitionTypeGUID);
            Console.WriteLine("  DestPath     <FileName>          = " + RawFwentry.UpdatePath.FileName);
            Console.WriteLine("\n");
            Console.WriteLine("    BackupPath <DiskType>          = " + RawFwentry.BackupPath.DiskType);
            Console.WriteLine("    BackupPath <PartitionName>     = " + RawFwentry.BackupPath.PartitionName);
            Console.WriteLine("    BackupPath <PartitionTypeGuid> = " + RawFwentry.BackupPath.PartitionTypeGUID);
            Console.WriteLine("    BackupPath <FileName>          = " + RawFwentry.BackupPath.FileName);

            // Then process all the fields according to the rules.
            if (!FwEntryFieldsValueChecking(ref RawFwentry, ref MetaDataFwentry, ref gDynamicVar))
            {
                return false;
            }

            // GUID assignment has to come after value mapping, because it tests the numeric
            // UpdateType set there. It also has to come before the combination check, so that
            // every entry that passes, and every IGNORE entry, carries a FileGuid.
            if (!AssignFileGuidForFwEntry(ref RawFwentry, ref MetaDataFwentry, ref gDynamicVar))
            {
                return false;
            }

            // Process the all the field combination rules.
            if (!FwEntryFieldsCombinationChecking(ref RawFwentry, ref MetaDataFwentry, ref gDynamicVar))
            {
                return false;
            }

            return true;
        }

        // validate all FwEntry.
        private static bool FwEntryListValidationMain(ref GlobalDynamicVariable gDynamicVar)
        {
            // Builds QpayloadFwEntryList from the raw entries, then runs list-wide checks over it:
            // disk types against the device flash type, unique DPP file names within each DPP
            // type, and partition path collisions between BLOCK_IO entries. The first failure
            // returns false.
            string matchIdentifier1 = null;
            string matchIdentifier2 = null;

            // Process each entry in the global XmlRawFwEntryList list.
            // Check all the parameter rules.
            for (int i = 0; i < gDynamicVar.XmlRawFwEntryList.Count; i++)
            {
                // Process this FwEntry
                XML_RAW_FWENTRY RawFwentry = gDynamicVar.XmlRawFwEntryList.First();

                // Create this FwEntry
                QPAYLOAD_METADATA_FWENTRY MetaDataFwentry = new QPAYLOAD_METADATA_FWENTRY();
                // Device paths start from FWENTRY_DEVICE_PATH(0) so that value checking has arrays
                // to copy into. The MatchIdentifier array exists only when some entry in the XML
                // has that tag; every entry then gets one, which stays all zeros for an entry with
                // no identifier.
                MetaDataFwentry.UpdatePath = new FWENTRY_DEVICE_PATH(0);
                MetaDataFwentry.BackupPath = new FWENTRY_DEVICE_PATH(0);
                if (gDynamicVar.isMatchIdentifierInXML)
                {
                    MetaDataFwentry.MatchIdentifier = new char[36];
                }

                // validate this FwEntry
                if (!FwEntryValidation(ref RawFwentry, ref MetaDataFwentry, ref gDynamicVar))
                {
                    Console.WriteLine("ERROR: Error validating firmware entry.");
                    return false;
                }

                // Add to global QpayloadFwEntryList
                if (MetaDataFwentry.Operation != (UInt32)FWENTRY_OPERATION_TYPE.IGNORE)
                {
                    // insert the FwEntry to qpayload fw entry list.
                    gDynamicVar.QpayloadFwEntryList.AddLast(MetaDataFwentry);
                }
                // list...Remove the first item of a list and add the item to the end of the same list.
                gDynamicVar.XmlRawFwEntryList.RemoveFirst();
                // Taking the head, removing it and appending the validated copy walks the list
                // exactly Count times. Afterwards the list is back in its original order and holds
                // the entries as changed by validation, including each FileGuid.
                gDynamicVar.XmlRawFwEntryList.AddLast(RawFwentry);
            }

            Console.WriteLine("FlashType exclusive checking\n");
            for (int i = 0; i < gDynamicVar.QpayloadFwEntryList.Count; i++)
            {
                // Only UPDATE entries reach this list, and each has a BLOCK_IO backup. DPP update
                // paths are skipped because they name a file, not a disk. Every other update path,
                // and every backup path, must use a disk type whose allowed flash types include
                // the device's.
                QPAYLOAD_METADATA_FWENTRY MetaDataFwentry = gDynamicVar.QpayloadFwEntryList.ElementAt(i);

                if (MetaDataFwentry.UpdateType != (UInt32)FWENTRY_UPDATE_TYPE.DPP_OBVIRO &&
                    MetaDataFwentry.UpdateType != (UInt32)FWENTRY_UPDATE_TYPE.DPP_OEM &&
                    MetaDataFwentry.UpdateType != (UInt32)FWENTRY_UPDATE_TYPE.DPP_EFI &&
                    !gDynamicVar.dFlashTypeByDiskType[(FWENTRY_DISK_TYPE)MetaDataFwentry.UpdatePath.DiskType].Contains(gDynamicVar.DeviceFlashType))
                {
                    //check update path
                    Console.WriteLine("ERROR: DiskType " + gDynamicVar.dDiskTypeByValue[(FWENTRY_DISK_TYPE)MetaDataFwentry.UpdatePath.DiskType]
                    + " can't be use on a " + gDynamicVar.dFlashTypeByValue[gDynamicVar.DeviceFlashType] + " device.");
                    return false;
                }

                if (!gDynamicVar.dFlashTypeByDiskType[(FWENTRY_DISK_TYPE)MetaDataFwentry.BackupPath.DiskType].Contains(gDynamicVar.DeviceFlashType))
                { // check backup path
                    Console.WriteLine("ERROR: DiskType " + gDynamicVar.dDiskTypeByValue[(FWENTRY_DISK_TYPE)MetaDataFwentry.BackupPath.DiskType]
                     + " can't be use on a " + gDynamicVar.dFlashTypeByValue[gDynamicVar.DeviceFlashType] + " device.");
                    return false;
                }
            }

            Console.WriteLine("OBVIRO Dpp Item Name exclusive checking\n");
            // find entries with OBVIRO DPP TYPE
            for (int i = 0; i < gDynamicVar.QpayloadFwEntryList.Count; i++)
            {
                // This is a pairwise check with j > i, so each pair is compared once. File names
                // are compared as whole char arrays turned into strings; because all of them were
                // filled the same way, equal text means equal arrays.
                QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry1 = gDynamicVar.QpayloadFwEntryList.ElementAt(i);
                if (QpayloadFwEntry1.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OBVIRO)
                {
                    // get update path.
                    String item1 = new String(QpayloadFwEntry1.UpdatePath.FileName);

                    // check if there is already an entry with same name
                    for (int j = (i + 1); j < gDynamicVar.QpayloadFwEntryList.Count; j++)
                    {
                        // get next item
                        QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry2 = gDynamicVar.QpayloadFwEntryList.ElementAt(j);
                        if (QpayloadFwEntry2.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OBVIRO)
                        {
                            // get its update path
                            String item2 = new String(QpayloadFwEntry2.UpdatePath.FileName);

                            // same name found.
                            if (item1.Equals(item2))
                            {
                                Console.WriteLine("ERROR: duplicated OBVIRO type DPP items found in the list.");
                                return false;
                            }
                        }
                    }
                }
            }

            Console.WriteLine("OEM Dpp Item Name exclusive checking\n");
            // find entries with OEM DPP TYPE
            for (int i = 0; i < gDynamicVar.QpayloadFwEntryList.Count; i++)
            {
                // The same rule is applied to DPP_OEM entries, in a separate pass, so an OBVIRO
                // entry and an OEM entry may share a file name.
                QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry1 = gDynamicVar.QpayloadFwEntryList.ElementAt(i);
                if (QpayloadFwEntry1.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OEM)
                {
                    // get update path.
                    String item1 = new String(QpayloadFwEntry1.UpdatePath.FileName);

                    // check if there is already an entry with same name
                    for (int j = (i + 1); j < gDynamicVar.QpayloadFwEntryList.Count; j++)
                    {
                        // get next item
                        QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry2 = gDynamicVar.QpayloadFwEntryList.ElementAt(j);
                        if (QpayloadFwEntry2.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.DPP_OEM)
                        {
                            // get its update path
                            String item2 = new String(QpayloadFwEntry2.UpdatePath.FileName);

                            // same name found.
                            if (item1.Equals(item2))
                            {
                                Console.WriteLine("ERROR: duplicated OEM type DPP items found in the list.");
                                return false;
                            }
                        }
                    }
                }
            }

            // find all similar destination partition devicepath's flashtype bak names
            Console.WriteLine("Partition device path exclusive checking\n");
            for (int i = 0; i < gDynamicVar.QpayloadFwEntryList.Count; i++)
            {
                // A BLOCK_IO partition is identified by disk type, partition type GUID and
                // partition name together. Two paths collide only when all three match.
                QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry1 = gDynamicVar.QpayloadFwEntryList.ElementAt(i);
                if (QpayloadFwEntry1.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.BLOCK_IO)
                {
                    // create the dest files name.
                    String sDestDevice1 = new String(QpayloadFwEntry1.UpdatePath.PartitionName);
                    String sDestDevice1Backup = new String(QpayloadFwEntry1.BackupPath.PartitionName);

                    // An entry may not back up onto the partition it updates.
                    if ((QpayloadFwEntry1.UpdatePath.DiskType == QpayloadFwEntry1.BackupPath.DiskType) &&
                        (QpayloadFwEntry1.UpdatePath.PartitionTypeGUID.Equals(QpayloadFwEntry1.BackupPath.PartitionTypeGUID)) &&
                        (sDestDevice1.Equals(sDestDevice1Backup)))
                    {
                        Console.WriteLine("ERROR: same partition update path and backup path found in the same entry.");
                        return false;
                    }

                    // search for similar entry.
                    for (int j = (i + 1); j < gDynamicVar.QpayloadFwEntryList.Count; j++)
                    {
                        QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry2 = gDynamicVar.QpayloadFwEntryList.ElementAt(j);
                        if (QpayloadFwEntry2.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.BLOCK_IO)
                        {
                            // create the device path names.
                            String sDestDevice2 = new String(QpayloadFwEntry2.UpdatePath.PartitionName);
                            String sDestDevice2Backup = new String(QpayloadFwEntry2.BackupPath.PartitionName);

                            // The identifiers are reset for each pair. A string is made only from
                            // an array that contains a non-zero char, so an entry without an
                            // identifier gives null. When isMatchIdentifierInXML is false, both
                            // stay null, and any shared update or backup partition below is an
                            // error.
                            matchIdentifier1 = matchIdentifier2 = null;
                            if(gDynamicVar.isMatchIdentifierInXML)
                            {
                                if (Array.Exists(QpayloadFwEntry1.MatchIdentifier, arrElement => arrElement != 0))
                                {
                                    matchIdentifier1 = new String(QpayloadFwEntry1.MatchIdentifier);
                                }
                                
                                if (Array.Exists(QpayloadFwEntry2.MatchIdentifier, arrElement => arrElement != 0))
                                {
                                    matchIdentifier2 = new String(QpayloadFwEntry2.MatchIdentifier);
                                }
                            }

                            // Two entries may update the same partition only if both carry
                            // identifiers, the identifiers differ, and their input binaries
                            // differ. For example, identifiers A and B with inputs xbl_a.elf and
                            // xbl_b.elf pass. A and B both using xbl.elf fail, as do two entries
                            // that both use A. The raw entries are found through the FileGuid each
                            // one was given during validation.
                            if ((QpayloadFwEntry1.UpdatePath.DiskType == QpayloadFwEntry2.UpdatePath.DiskType) &&
                                (QpayloadFwEntry1.UpdatePath.PartitionTypeGUID.Equals(QpayloadFwEntry2.UpdatePath.PartitionTypeGUID)) &&
                                (sDestDevice1.Equals(sDestDevice2)))
                            {
                                if (String.IsNullOrEmpty(matchIdentifier1) || String.IsNullOrEmpty(matchIdentifier2))
                                {    
                                   Console.WriteLine("ERROR: same partition update path found in the list.");
                                   return false;
                                }

                                if (matchIdentifier1.Equals(matchIdentifier2))
                                {
                                    Console.WriteLine("ERROR: same partition update path with same match identifier found in the list.");
                                    return false;
                                }

                                if (!matchIdentifier1.Equals(matchIdentifier2))
                                {
                                    XML_RAW_FWENTRY RawFwentry1 = FindXmlRawFwEntryNode(ref QpayloadFwEntry1, ref gDynamicVar);
                                    XML_RAW_FWENTRY RawFwentry2 = FindXmlRawFwEntryNode(ref QpayloadFwEntry2, ref gDynamicVar);

                                    if (RawFwentry1.InputBinary.Equals(RawFwentry2.InputBinary))
                                    {
                                        Console.WriteLine("ERROR: same partition update path with same input binary found in the list.");
                                        return false;
                                    }
                                }
                            }

                            // Collisions between one entry's update path and another entry's
                            // backup path are refused in both directions, whatever the
                            // identifiers.
                            if ((QpayloadFwEntry1.UpdatePath.DiskType == QpayloadFwEntry2.BackupPath.DiskType) &&
                                (QpayloadFwEntry1.UpdatePath.PartitionTypeGUID.Equals(QpayloadFwEntry2.BackupPath.PartitionTypeGUID)) &&
                                (sDestDevice1.Equals(sDestDevice2Backup)))
                            {
                                Console.WriteLine("ERROR: same partition update path and backup path found in the list.");
                                return false;
                            }

                            if ((QpayloadFwEntry1.BackupPath.DiskType == QpayloadFwEntry2.UpdatePath.DiskType) &&
                                (QpayloadFwEntry1.BackupPath.PartitionTypeGUID.Equals(QpayloadFwEntry2.UpdatePath.PartitionTypeGUID)) &&
                                (sDestDevice1Backup.Equals(sDestDevice2)))
                            {
                                Console.WriteLine("ERROR: same partition update path and backup path found in the list.");
                                return false;
                            }

                            // A shared backup partition follows the same identifier and
                            // input-binary rule as a shared update partition.
                            if ((QpayloadFwEntry1.BackupPath.DiskType == QpayloadFwEntry2.BackupPath.DiskType) &&
                                (QpayloadFwEntry1.BackupPath.PartitionTypeGUID.Equals(QpayloadFwEntry2.BackupPath.PartitionTypeGUID)) &&
                                (sDestDevice1Backup.Equals(sDestDevice2Backup)))
                            {
                                if (String.IsNullOrEmpty(matchIdentifier1) || String.IsNullOrEmpty(matchIdentifier2))
                                {    
                                    Console.WriteLine("ERROR: same partition backup path found in the list.");
                                    return false;
                                }

                                if (matchIdentifier1.Equals(matchIdentifier2))
                                {
                                    Console.WriteLine("ERROR: same partition backup path with same match identifier found in the list.");
                                    return false;
                                }

                                if (!matchIdentifier1.Equals(matchIdentifier2))
                                {
                                    XML_RAW_FWENTRY RawFwentry1 = FindXmlRawFwEntryNode(ref QpayloadFwEntry1, ref gDynamicVar);
                                    XML_RAW_FWENTRY RawFwentry2 = FindXmlRawFwEntryNode(ref QpayloadFwEntry2, ref gDynamicVar);

                                    if (RawFwentry1.InputBinary.Equals(RawFwentry2.InputBinary))
                                    {
                                        Console.WriteLine("ERROR: same partition backup path with same input binary found in the list.");
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Console.WriteLine("Fat device path exclusive checking\n");
            // find all dest path is not FAT_FILE TYPE.
            for (int i = 0; i < gDynamicVar.QpayloadFwEntryList.Count; i++)
            {
                QPAYLOAD_METADATA_FWENTRY QpayloadFwEntry1 = gDynamicVar.QpayloadFwEntryList.ElementAt(i);
                if (QpayloadFwEntry1.UpdateType == (UInt32)FWENTRY_UPDATE_TYPE.FAT_FILE)
                {
                    Console.WriteLine("Invalid BackupPath");
                    return false;
                }
            }

            return true;

        }

        //Parse the input XML and fill the Gloable structures.
        private static bool ParseInputXml(string sXMLFile, ref string sBreakingChangeNumber, ref GlobalDynamicVariable gDynamicVar)
        {
            // Reads the FwEntry elements into XmlRawFwEntryList in document order, and the
            // Metadata element into sBreakingChangeNumber and gDynamicVar.DeviceFlashType. Values
            // are stored as trimmed raw text; mapping and checks happen later in
            // FwEntryListValidationMain. Apart from a load error, only a malformed Metadata node
            // makes this method return false.
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, the loader does not fetch external resources, such as DTDs or
            // external entities, that the file refers to.
            xDoc.XmlResolver = null;
            string nodeValue = null;

            try
            {
                xDoc.Load(sXMLFile);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error loading XML document.Message:{0}", e.Message);
                return false;
            }

            //Process FwEntry Nodes
            foreach (XmlNode fw_entry in xDoc.SelectNodes("//FwEntry"))
            {
                XML_RAW_FWENTRY raw_fw_entry = new XML_RAW_FWENTRY();

                // Child elements are matched by local name, ignoring case. Unknown names, text and
                // comments are skipped, and when a tag repeats, the last value wins. Absent tags
                // stay null, which the field checks treat as missing.
                for (int i = 0; i < fw_entry.ChildNodes.Count; i++)
                {
                    // InnerXml keeps markup and escaped entities as written, so a value containing
                    // "&amp;" is stored with the entity text.
                    nodeValue = fw_entry.ChildNodes[i].InnerXml.Trim();

                    if (fw_entry.ChildNodes[i].LocalName.Equals("Operation", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.Operation = nodeValue;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("InputBinary", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.InputBinary = nodeValue;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("InputPath", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.InputPath = nodeValue;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("UpdateType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.UpdateType = nodeValue;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("BackupType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.BackupType = nodeValue;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("MatchIdentifier", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.MatchIdentifier = nodeValue;
                        // A single entry setting this flag changes how every entry is built, both
                        // in FwEntryListValidationMain and in FwEntryFieldsValueChecking.
                        gDynamicVar.isMatchIdentifierInXML = true;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("BinaryType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        raw_fw_entry.BinaryType = nodeValue;
                        // Likewise, one BinaryType tag anywhere switches every entry to the
                        // per-entry revision handling in FwEntryFieldsValueChecking.
                        gDynamicVar.isBinaryTypeInXML = true;
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("ARValidation", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Each Image child becomes one raw image, even if it has neither FileName
                        // nor ARValidationType. An ARValidation with no Image children leaves
                        // Images null, so no images are checked later.
                        XmlNodeList images = fw_entry.ChildNodes[i].SelectNodes("Image");
                        if (images != null && images.Count > 0)
                        {
                            List<XML_RAW_FWENTRY_IMAGE> lsRawArImage = new List<XML_RAW_FWENTRY_IMAGE>();

                            foreach (XmlNode item in images)
                            {
                                XML_RAW_FWENTRY_IMAGE raw_ar_image = new XML_RAW_FWENTRY_IMAGE();

                                foreach (XmlNode image in item.ChildNodes)
                                {
                                    nodeValue = image.InnerXml.Trim();
                                    if (image.LocalName.Equals("FileName", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_ar_image.FileName = nodeValue;
                                        Console.WriteLine("FileName: " + raw_ar_image.FileName);
                                    }
                                    else if (image.LocalName.Equals("ARValidationType", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_ar_image.ARValidationType = nodeValue;
                                        Console.WriteLine("ARValidationType: " + raw_ar_image.ARValidationType);
                                    }
                                }

                                lsRawArImage.Add(raw_ar_image);
                            }

                            raw_fw_entry.ARValidation.Images = lsRawArImage.ToArray();
                        }
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("Dest", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Exactly one Dest must exist anywhere under the FwEntry. With two or
                        // more, the update path stays empty, and an UPDATE entry later fails the
                        // field checks that require it.
                        XmlNodeList devicePaths = fw_entry.SelectNodes(".//Dest");

                        if (devicePaths.Count == 1)  // only one destination is permitted for now
                        {
                            foreach (XmlNode devicePath in devicePaths)
                            {
                                for (int j = 0; j < devicePath.ChildNodes.Count; j++)
                                {
                                    nodeValue = devicePath.ChildNodes[j].InnerXml.Trim();

                                    if (devicePath.ChildNodes[j].LocalName.Equals("DiskType", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.UpdatePath.DiskType = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("PartitionName", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.UpdatePath.PartitionName = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("PartitionTypeGUID", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.UpdatePath.PartitionTypeGUID = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("FileName", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.UpdatePath.FileName = nodeValue;
                                    }
                                }
                            }
                        }
                    }
                    else if (fw_entry.ChildNodes[i].LocalName.Equals("Backup", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Backup follows the same only-one rule as Dest.
                        XmlNodeList devicePaths = fw_entry.SelectNodes(".//Backup");

                        if (devicePaths.Count == 1)  // only one backup is permitted for now
                        {
                            foreach (XmlNode devicePath in devicePaths)
                            {
                                for (int j = 0; j < devicePath.ChildNodes.Count; j++)
                                {
                                    nodeValue = devicePath.ChildNodes[j].InnerXml.Trim();

                                    if (devicePath.ChildNodes[j].LocalName.Equals("DiskType", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.BackupPath.DiskType = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("PartitionName", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.BackupPath.PartitionName = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("PartitionTypeGUID", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.BackupPath.PartitionTypeGUID = nodeValue;
                                    }
                                    else if (devicePath.ChildNodes[j].LocalName.Equals("FileName", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        raw_fw_entry.BackupPath.FileName = nodeValue;
                                    }
                                }
                            }
                        }
                    }
                }

                // The entry is added even when it has no recognized tags; validation decides later
                // whether it is usable.
                gDynamicVar.XmlRawFwEntryList.AddLast(raw_fw_entry);
            }

            //Process Metadata note
            foreach (XmlNode metadata_entry in xDoc.SelectNodes("//Metadata"))
            {
                // Each Metadata node is processed in turn, so when there are several, the last one
                // sets the results. When there is none, the breaking change number stays "0",
                // DeviceFlashType keeps its earlier value, and parsing still succeeds.
                bool bBreakingChangeNumberFlagFound = false;
                bool bFlashTypeFlagFound = false;

                string sBreakingChangeNumberNode = "0";
                string sFlashTypeNode = "0";

                // ChildNodes counts every child node, not only elements. A comment inside Metadata
                // makes three and fails, while whitespace between elements is not kept by default
                // and does not count. Two children with the same name also fail below, because the
                // other element is then reported missing.
                if (metadata_entry.ChildNodes.Count != 2)
                {
                    Console.WriteLine("ERROR: Malformed XML.MetaData node does not contain two element.");
                    return false;
                }

                for (int i = 0; i < metadata_entry.ChildNodes.Count; i++)
                {
                    if (metadata_entry.ChildNodes[i].LocalName.Equals("BreakingChangeNumber", StringComparison.CurrentCultureIgnoreCase))
                    {
                        sBreakingChangeNumberNode = metadata_entry.ChildNodes[i].InnerXml.Trim();
                        bBreakingChangeNumberFlagFound = true;
                    }
                    else if (metadata_entry.ChildNodes[i].LocalName.Equals("FlashType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        sFlashTypeNode = metadata_entry.ChildNodes[i].InnerXml.Trim();
                        bFlashTypeFlagFound = true;
                    }
                }

                if (!bBreakingChangeNumberFlagFound)
                {
                    Console.WriteLine("Warning: MetaData does not contain BreakingChangeNumber element.");
                    return false;
                }
                else
                {
                    // Only one or more ASCII digits pass: 12 passes, but -1, 1.0 and an empty tag
                    // do not.
                    if (!Regex.IsMatch(sBreakingChangeNumberNode, "^[0-9]+$"))
                    {
                        Console.WriteLine("ERROR: Invalid BreakingChangeNumber in the XML file. BreakingChangeNumber should only contain numbers.");
                        return false;
                    }
                    sBreakingChangeNumber = sBreakingChangeNumberNode;
                }
                if (!bFlashTypeFlagFound)
                {
                    Console.WriteLine("Warning: MetaData does not contain FlashType element.");
                    return false;
                }
                else if (!gDynamicVar.dFlashTypeByString.ContainsKey(sFlashTypeNode.ToUpper()))
                {
                    Console.WriteLine("ERROR: Invalid FlashType in the XML file. FlashType should only be UFS or EMMC.");
                    return false;
                }
                else
                {
                    // Later used by FwEntryValidation's printout and by the disk-type checks in
                    // FwEntryListValidationMain.
                    gDynamicVar.DeviceFlashType = gDynamicVar.dFlashTypeByString[sFlashTypeNode.ToUpper()];
                }
            }

            return true;
        }
        #endregion
    } // class ends
}// namespace ends
