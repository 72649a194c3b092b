/*
 * Feeds FVCreator lists and version files it must refuse, checking the message and that no out.fv
 * appears. With accepted lists it checks where fields land in Metadata.dat and which file each
 * entry packs. RefusedLists groups its cases by the check they hit: the Metadata node, values of
 * one entry, combinations within an entry, rules across the list, and finding the images. Since
 * RefusedListWritesNoFv writes no image, a list that passes every rule ends in the image lookup.
 */
using System.IO;
using System.Text;
using Xunit;
using static FVCreator.Tests.FvRun;

namespace FVCreator.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Both paths of A are on UFS_LUN4 with BLOCK_IO update and backup.
        /// </summary>
        private static readonly string A = Entry("a.bin", Part("a_a"), Part("a_b"));

        private static string Id(string matchIdentifier)
        {
            return BlockIo + "<MatchIdentifier>" + matchIdentifier + "</MatchIdentifier>";
        }

        /// <summary>
        /// Pass an empty binaryType to leave BinaryType out; each image string is the inner XML of
        /// one Image.
        /// </summary>
        private static string Images(string binaryType, params string[] images)
        {
            string xml = BlockIo + binaryType + "<ARValidation>";
            foreach (string image in images)
            {
                xml += "<Image>" + image + "</Image>";
            }
            return xml + "</ARValidation>";
        }

        /// <summary>
        /// Each case pairs a list with a piece of the expected output. Each case changes one
        /// element of an otherwise accepted entry. A 37-character name is one more than the
        /// 36-character field. The backup without PartitionTypeGUID fails only the backup check.
        /// EMMC_USER is refused because Meta declares UFS. The two DPP_OEM entries share one
        /// destination file name.
        /// </summary>
        public static TheoryData<string, string> RefusedLists = new TheoryData<string, string>
        {
            // Metadata
            { Xml(A, "<Metadata><BreakingChangeNumber>1a</BreakingChangeNumber><FlashType>UFS</FlashType></Metadata>"), "Invalid BreakingChangeNumber" },
            { Xml(A, "<Metadata><BreakingChangeNumber>1</BreakingChangeNumber><FlashType>NAND</FlashType></Metadata>"), "Invalid FlashType" },
            { Xml(A, "<Metadata><BreakingChangeNumber>1</BreakingChangeNumber><Flash>UFS</Flash></Metadata>"), "MetaData does not contain FlashType element" },
            // entry values
            { Xml(Entry("a.bin", Part("a_a"), Part("a_b"), BlockIo.Replace(">UPDATE<", ">FLASH<"))), "Operation FLASH is not recognized" },
            { Xml(Entry("a.bin", Part("a_a"), Part("a_b"), BlockIo.Replace("<Operation>UPDATE</Operation>", ""))), "ERROR: Error validating firmware entry." },
            { Xml(Entry("a.bin", Part("a_a"), Part("a_b"), BlockIo.Replace(">BLOCK_IO</U", ">FAT_FILE</U"))), "<UpdateType> is not supported for FAT_FILE" },
            { Xml(Entry("a.bin", Part(new string('p', 37)), Part("a_b"))), "More than 36 characters found in <PartitionName>" },
            { Xml(Entry("a.bin", Part("SYSFW_VERSION"), Part("a_b"))), "Partition name SYSFW_VERSION is not allowed" },
            { Xml(Entry("a.bin", Part("a_a").Replace(PartGuid, "{not-a-guid}"), Part("a_b"))), "Failure creating partitionTypeGuid" },
            { Xml(Entry("a.bin", Part("a_a"), Part("a_b"), Images("", "<ARValidationType>SVN</ARValidationType>"))), "BinaryType is MANDATORY" },
            { Xml(Entry("a.bin", Part("a_a"), Part("a_b"), Images("<BinaryType>RAW</BinaryType>", "<ARValidationType>SVN</ARValidationType>", "<ARValidationType>SVN</ARValidationType>"))),
              "More than 1 image found for RAW FwEntry" },
            // combinations
            { Xml(Entry("a.bin", Part("a_a"), "<DiskType>UFS_LUN4</DiskType><PartitionName>a_b</PartitionName>")), "BackupPath partition validation failed" },
            { Xml(Entry("d.bin", "", Part("d_b"), DppOem)), "Empty <FileName> tag is not allowed on DPP file operation" },
            // list rules
            { Xml(Entry("a.bin", Part("a_a", "EMMC_USER"), Part("a_b"))), "DiskType EMMC_USER can't be use on a UFS device." },
            { Xml(Entry("d.bin", "<FileName>OEM.BIN</FileName>", Part("d_b"), DppOem) + Entry("e.bin", "<FileName>OEM.BIN</FileName>", Part("e_b"), DppOem)),
              "duplicated OEM type DPP items found in the list." },
            { Xml(A + Entry("b.bin", Part("a_a"), Part("b_b"))), "same partition update path found in the list." },
            { Xml(Entry("a.bin", Part("a_a"), Part("a_a"))), "same partition update path and backup path found in the same entry." },
            // each pair is compared by its own identifiers: c shares p with a, and has none
            { Xml(Entry("a.bin", Part("p"), Part("a_b"), Id("X")) + Entry("b.bin", Part("q"), Part("b_b"), Id("Y")) + Entry("c.bin", Part("p"), Part("c_b"))),
              "same partition update path found in the list." },
            // finding images
            { Xml(A), "File a.bin cannot be found in any of the search paths." },
            { Xml(Entry("a", Part("a_a"), Part("a_b"))), "ERROR: Error Generating FFS files." },
        };

        [Theory]
        [MemberData(nameof(RefusedLists))]
        public void RefusedListWritesNoFv(string xml, string expected)
        {
            using (FvRun run = new FvRun())
            {
                // SysFw supplies a valid version file, so only the list can cause the refusal.
                Assert.Contains(expected, run.SysFw(xml));
                Assert.False(File.Exists(run.PathOf("out.fv")));
            }
        }

        /// <summary>
        /// A flippedByte of -1 leaves the file intact, while 16 is the first byte of the CRC field,
        /// so the stored CRC stops matching. When present is false, no version file exists and
        /// none.bin is named.
        /// </summary>
        [Theory]
        [InlineData(false, -1, 28, "ERROR: Invalid SYSFW_VERSION.BIN file")]
        [InlineData(true, 16, 28, "ERROR: Wrong SYSFW_VERSION.BIN file is supplied")]
        // a VersionDataSize past the structure makes the CRC check throw
        [InlineData(true, -1, 64, "ERROR: Wrong SYSFW_VERSION.BIN file is supplied")]
        // a file shorter than the structure, its CRC over its own length
        [InlineData(true, -1, 20, "ERROR: Error parsing SYSFW_VERSION.BIN file")]
        public void RefusedVersionFileWritesNoFv(bool present, int flippedByte, uint size, string expected)
        {
            using (FvRun run = new FvRun())
            {
                run.Image("img/a.bin");
                byte[] version = Version(size: size);
                if (flippedByte >= 0)
                {
                    version[flippedByte] ^= 0xFF;
                }
                if (present)
                {
                    File.WriteAllBytes(run.PathOf("SYSFW_VERSION.bin"), version);
                }

                // When the version file is absent, list.xml is not written either, yet the
                // expected message is still the one about the version file.
                string output = present ? run.SysFw(Xml(A)) : run.Exec("out.fv", "-FvType", "SYS_FW", "list.xml", "none.bin", "img");

                Assert.Contains(expected, output);
                Assert.False(File.Exists(run.PathOf("out.fv")));
            }
        }

        [Fact]
        public void FatImageNamesLandInTheMetadata()
        {
            using (FvRun run = new FvRun())
            {
                run.Image("img/a.bin");
                // A FAT entry with two images, each giving a file name and an anti-rollback type.
                run.SysFw(Xml(Entry("a.bin", Part("a_a"), Part("a_b"), Images("<BinaryType>FAT</BinaryType>",
                    "<FileName>EFI/A.EFI</FileName><ARValidationType>SVN</ARValidationType>",
                    "<FileName>EFI/B.EFI</FileName><ARValidationType>HASH</ARValidationType>"))));

                byte[] metadata = run.Metadata();
                // Without ARValidation the earlier test read 1 here; with it, 2.
                Assert.Equal(2u, U32(metadata, 0, 686)); // revision 2
                Assert.Equal(2u, U32(metadata, 0, 690)); // FAT
                // The first image's FileName starts at 694 and its type at 694 + 255 = 949; the
                // second image starts 291 bytes later, at 985, and its type at 1240.
                Assert.Equal("EFI/A.EFI", Text(metadata, 0, 694, 255));
                Assert.Equal("SVN", Text(metadata, 0, 949, 36));
                Assert.Equal("EFI/B.EFI", Text(metadata, 0, 985, 255));
                Assert.Equal("HASH", Text(metadata, 0, 1240, 36));
            }
        }

        [Fact]
        public void DifferentMatchIdentifiersShareAnUpdatePartition()
        {
            using (FvRun run = new FvRun())
            {
                byte[] a = run.Image("img/a.bin");
                byte[] b = run.Image("img/b.bin");
                // Both entries update partition p but carry different identifiers, which the
                // three-entry refused case does not.
                run.SysFw(Xml(Entry("a.bin", Part("p"), Part("a_b"), Id("X")) + Entry("b.bin", Part("p"), Part("b_b"), Id("Y"))));

                byte[] metadata = run.Metadata();
                // 650 is the MatchIdentifier field.
                Assert.Equal("X", Text(metadata, 0, 650, 36));
                Assert.Equal("Y", Text(metadata, 1, 650, 36));
                var files = run.Files();
                Assert.Equal(a, files[0].Value);
                Assert.Equal(b, files[1].Value);
            }
        }

        [Fact]
        public void InputPathComesBeforeTheSearchPathsAndSharedBaseNamesStayApart()
        {
            using (FvRun run = new FvRun())
            {
                byte[] own = run.Image("own/abl.elf", "from InputPath");
                byte[] searched = run.Image("img/abl.elf", "from the search path");
                // Both entries name abl.elf; only the first gives InputPath own.
                run.SysFw(Xml(Entry("abl.elf", Part("abl_a"), Part("bk_a"), BlockIo + "<InputPath>own</InputPath>")
                              + Entry("abl.elf", Part("abl_b"), Part("bk_b"))));

                var files = run.Files();
                // Two images plus Metadata.dat.
                Assert.Equal(3, files.Count);
                Assert.Equal(own, files[0].Value);
                Assert.Equal(searched, files[1].Value);
            }
        }

        [Fact]
        public void Crc32GivesTheCheckValue()
        {
            // 0xCBF43926 is the well-known check value of the common CRC-32 over the nine ASCII
            // digits 1 to 9.
            Assert.Equal(0xCBF43926u, Program.CalcCRC32(Encoding.ASCII.GetBytes("123456789"), 9));
        }
    }
}
