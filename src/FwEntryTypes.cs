using System;
using System.Runtime.InteropServices;

namespace FVCreator
{
    // kind of firmware volume given with -FvType
    public enum FV_TYPE
    {
        UNKNOWN,
        SYS_FW,
        EC_FW
    }

    // <Operation>: no member is 0, so an entry without one is refused.
    public enum FWENTRY_OPERATION_TYPE : uint
    {
        UPDATE = 1,
        IGNORE = 2
    }

    // <UpdateType>; 0 in the metadata means none was given.
    public enum FWENTRY_UPDATE_TYPE : uint
    {
        BLOCK_IO = 1,
        FAT_FILE,
        DPP_OBVIRO,
        DPP_OEM,
        DPP_EFI
    }

    // <BackupType>; 0 in the metadata means none was given.
    public enum FWENTRY_BACKUP_TYPE : uint
    {
        BLOCK_IO = 1,
        FAT_FILE
    }

    // <BinaryType>; 0 in the metadata means none was given.
    public enum FWENTRY_BINARY_TYPE : uint
    {
        RAW = 1,
        FAT
    }

    // <FlashType> of the Metadata node: the kind of storage the device has.
    public enum DEVICE_FLASH_TYPE
    {
        UFS,
        EMMC
    }

    // <DiskType>: the logical units of an UFS device and the areas of an eMMC device.
    public enum FWENTRY_DISK_TYPE : uint
    {
        UFS_LUN0 = 1,
        UFS_LUN1,
        UFS_LUN2,
        UFS_LUN3,
        UFS_LUN4,
        UFS_LUN5,
        UFS_LUN6,
        UFS_LUN7,
        EMMC_USER,
        EMMC_BOOT1,
        EMMC_BOOT2,
        EMMC_GPP1,
        EMMC_GPP2,
        EMMC_GPP3,
        EMMC_GPP4
    }

    // <Image> of <ARValidation>, as written in the XML.
    public struct XML_RAW_FWENTRY_IMAGE
    {
        public string FileName;
        public string ARValidationType;
    }

    // <ARValidation>, as written in the XML; null Images means none was given.
    public struct XML_RAW_FWENTRY_ARVALIDATION
    {
        public XML_RAW_FWENTRY_IMAGE[] Images;
    }

    // <Dest> or <Backup>, as written in the XML.
    public struct XML_RAW_FWENTRY_DEVICE_PATH
    {
        public string DiskType;
        public string PartitionName;
        public string PartitionTypeGUID;
        public string FileName;
    }

    // <FwEntry>, as written in the XML, with the GUID of its firmware file.
    public struct XML_RAW_FWENTRY
    {
        public string Operation;
        public string InputBinary;
        public string InputPath;
        public string UpdateType;
        public string BackupType;
        public string MatchIdentifier;
        public string BinaryType;
        public string FileGuid;
        public XML_RAW_FWENTRY_ARVALIDATION ARValidation;
        public XML_RAW_FWENTRY_DEVICE_PATH UpdatePath;
        public XML_RAW_FWENTRY_DEVICE_PATH BackupPath;
    }

    // SYSFW_VERSION.bin
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QSYS_FW_VERSION_DATA
    {
        public UInt64 Signature;
        public UInt32 Revision;
        public UInt32 VersionDataSize;
        public UInt32 VersionDataCrc32;
        public UInt32 FwVersion;
        public UInt32 LowestSupportedFwVersion;

        public byte[] ToBytes()
        {
            return StructureBytes.Of(this);
        }
    }

    // header of Metadata.dat
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QPAYLOAD_METADATA_HEADER
    {
        public UInt32 Signature1;
        public UInt32 Signature2;
        public UInt32 Size;
        public UInt32 Reserved1;
        public UInt32 Revision;
        public UInt32 FirmwareVersion;
        public UInt32 LowestSupportedVersion;
        public UInt32 BreakingChangeNumber;
        public UInt32 Reserved2;
        public UInt32 EntryCount;

        public byte[] ToBytes()
        {
            return StructureBytes.Of(this);
        }
    }

    // destination or backup of an entry in Metadata.dat
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FWENTRY_DEVICE_PATH
    {
        public UInt32 DiskType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public char[] PartitionName;
        public Guid PartitionTypeGUID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] FileName;

        public FWENTRY_DEVICE_PATH(int diskType)
        {
            DiskType = (UInt32)diskType;
            PartitionName = new char[36];
            PartitionTypeGUID = Guid.Empty;
            FileName = new char[255];
        }
    }

    // anti-rollback image of an entry in Metadata.dat
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FWENTRY_IMAGE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] FileName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public char[] ARValidationType;
    }

    // anti-rollback images of an entry in Metadata.dat, at most two
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FWENTRY_ARVALIDATION
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public FWENTRY_IMAGE[] Images;

        public FWENTRY_ARVALIDATION(int imageCount)
        {
            Images = new FWENTRY_IMAGE[imageCount];
        }
    }

    // entry of Metadata.dat, one for each entry that is not ignored
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QPAYLOAD_METADATA_FWENTRY
    {
        public Guid FileGuid;
        public UInt32 Operation;
        public UInt32 UpdateType;
        public UInt32 BackupType;
        public FWENTRY_DEVICE_PATH UpdatePath;
        public FWENTRY_DEVICE_PATH BackupPath;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public char[] MatchIdentifier;
        public UInt32 Revision;
        public UInt32 BinaryType;
        public FWENTRY_ARVALIDATION ARValidation;
    }

    internal static class StructureBytes
    {
        // the marshalled bytes of a structure
        public static byte[] Of(object structure)
        {
            byte[] bytes = new byte[Marshal.SizeOf(structure)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);

            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }

            return bytes;
        }
    }
}
