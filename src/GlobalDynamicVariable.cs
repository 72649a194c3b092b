using System;
using System.Collections.Generic;
using System.Linq;

namespace FVCreator
{
    // What the XML gives and what validation builds from it, with the words the XML may use.
    public class GlobalDynamicVariable
    {
        public LinkedList<XML_RAW_FWENTRY> XmlRawFwEntryList = new LinkedList<XML_RAW_FWENTRY>();
        public LinkedList<QPAYLOAD_METADATA_FWENTRY> QpayloadFwEntryList = new LinkedList<QPAYLOAD_METADATA_FWENTRY>();
        public bool isMatchIdentifierInXML = false;
        public bool isBinaryTypeInXML = false;
        public DEVICE_FLASH_TYPE DeviceFlashType = DEVICE_FLASH_TYPE.UFS;

        // The words are the members' names in capitals; the XML's text is upper-cased before the look-up.
        public Dictionary<string, FWENTRY_OPERATION_TYPE> dOperationTypeByString = ByString<FWENTRY_OPERATION_TYPE>();
        public Dictionary<FWENTRY_OPERATION_TYPE, string> dOperationTypeByValue = ByValue<FWENTRY_OPERATION_TYPE>();
        public Dictionary<string, FWENTRY_UPDATE_TYPE> dUpdateTypeByString = ByString<FWENTRY_UPDATE_TYPE>();
        public Dictionary<string, FWENTRY_BACKUP_TYPE> dBackupTypeByString = ByString<FWENTRY_BACKUP_TYPE>();
        public Dictionary<string, FWENTRY_BINARY_TYPE> dBinaryTypeByString = ByString<FWENTRY_BINARY_TYPE>();
        public Dictionary<string, FWENTRY_DISK_TYPE> dDiskTypeByString = ByString<FWENTRY_DISK_TYPE>();
        public Dictionary<FWENTRY_DISK_TYPE, string> dDiskTypeByValue = ByValue<FWENTRY_DISK_TYPE>();
        public Dictionary<string, DEVICE_FLASH_TYPE> dFlashTypeByString = ByString<DEVICE_FLASH_TYPE>();
        public Dictionary<DEVICE_FLASH_TYPE, string> dFlashTypeByValue = ByValue<DEVICE_FLASH_TYPE>();

        // the flash types each disk type is found on: UFS_LUNn on UFS devices, EMMC_* on eMMC devices
        public Dictionary<FWENTRY_DISK_TYPE, List<DEVICE_FLASH_TYPE>> dFlashTypeByDiskType =
            ByValue<FWENTRY_DISK_TYPE>().ToDictionary(d => d.Key, d => new List<DEVICE_FLASH_TYPE>
                { d.Value.StartsWith("UFS_") ? DEVICE_FLASH_TYPE.UFS : DEVICE_FLASH_TYPE.EMMC });

        // Fixed GUIDs of DPP items by destination file name (upper case). None is known, so DPP
        // entries get generated GUIDs.
        public Dictionary<string, string> dFileGuidByDestDppItemFile = new Dictionary<string, string>();

        private static Dictionary<string, T> ByString<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToDictionary(v => v.ToString());
        }

        private static Dictionary<T, string> ByValue<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToDictionary(v => v, v => v.ToString());
        }
    }
}
