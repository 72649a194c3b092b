/*
 * Runs FVCreator.exe end to end through FvRun and checks its console output, the Metadata.dat it
 * writes and the firmware files inside the volume it builds. The SYS_FW case checks three things:
 * an IGNORE entry leaves no trace, each other entry becomes one raw firmware file in list order
 * with Metadata.dat packed last, and the folder gains nothing beyond the metadata and the volume.
 * The EC_FW and error cases check that a lone image is packed without metadata and that bad
 * arguments write no volume.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static FVCreator.Tests.FvRun;

namespace FVCreator.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void VersionPrintsTheToolVersion()
        {
            using (FvRun run = new FvRun())
            {
                Assert.Contains("Version: 1.1", run.Exec("-v"));
            }
        }

        [Fact]
        public void SysFwPacksEachEntryThenTheMetadata()
        {
            using (FvRun run = new FvRun())
            {
                byte[] a = run.Image("img/a.bin");
                byte[] d = run.Image("img/d.bin");
                // The list has a, which updates UFS_LUN1 and backs up to the default UFS_LUN4;
                // then an IGNORE entry with no paths; then d, a DPP_OEM entry whose destination is
                // only a file name.
                run.SysFw(Xml(Entry("a.bin", Part("a_a", "UFS_LUN1"), Part("a_b"))
                    + "<FwEntry><InputBinary>i.bin</InputBinary><Operation>IGNORE</Operation></FwEntry>"
                    + Entry("d.bin", "<FileName>OEM.BIN</FileName>", Part("d_b"), DppOem)));

                byte[] metadata = run.Metadata();
                // The firmware and lowest versions come from the default version file (0x20001 and
                // 0x10000), and 7 is the BreakingChangeNumber of Meta. The entry count is 2
                // because the IGNORE entry gets no entry.
                Assert.Equal(new uint[] { 0x2E1946FB, 0x7F744D57, 24, 0, 5, 0x20001, 0x10000, 7, 0, 2 },
                             Enumerable.Range(0, 10).Select(i => BitConverter.ToUInt32(metadata, 4 * i)));
                // With the 40-byte header and 1276 bytes per entry, this is 2592 bytes.
                Assert.Equal(40 + 2 * EntrySize, metadata.Length);
                // Operation, UpdateType, BackupType, then the update path's DiskType
                Assert.Equal(new uint[] { 1, 1, 1, 2 }, new[] { 16, 20, 24, 28 }.Select(o => U32(metadata, 0, o)));
                Assert.Equal("a_a", Text(metadata, 0, 32, 36));
                // 68 is 28 for the update path, plus 4 for DiskType, plus 36 for the partition
                // name, giving the start of its partition type GUID.
                Assert.Equal(new Guid(PartGuid), new Guid(metadata.Skip(40 + 68).Take(16).ToArray()));
                // 343 is 28 plus the 311-byte update path plus the backup's 4-byte DiskType.
                Assert.Equal("a_b", Text(metadata, 0, 343, 36));
                // DPP_OEM is 4, and the DiskType is 0 because d's destination names no disk.
                Assert.Equal(new uint[] { 1, 4, 1, 0 }, new[] { 16, 20, 24, 28 }.Select(o => U32(metadata, 1, o)));
                // 84 is the FileName field of the update path, behind DiskType, name and GUID.
                Assert.Equal("OEM.BIN", Text(metadata, 1, 84, 255));
                // no MatchIdentifier, BinaryType or ARValidation given: zero bytes around revision 1
                Assert.Equal(1u, U32(metadata, 0, 686));
                // This covers entry bytes 650 to 1275, skipping 686 to 689, which hold the
                // revision.
                Assert.All(metadata.Skip(40 + 650).Take(EntrySize - 650).Where((b, i) => i < 36 || i >= 40), b => Assert.Equal(0, b));

                var files = run.Files();
                // The first two GUIDs equal the FileGuid fields of the entries, so each binary is
                // found through its entry; Metadata.dat gets a fixed GUID.
                Assert.Equal(new[] { FileGuid(metadata, 0), FileGuid(metadata, 1), new Guid("C7340E65-0D5D-43D6-ABB7-39751D5EC8E7") },
                             files.Select(f => f.Key));
                Assert.Equal(a, files[0].Value);
                Assert.Equal(d, files[1].Value);
                Assert.Equal(metadata, files[2].Value);

                // GetFiles lists only the top level, so img is not counted; ordinal order puts
                // upper case before lower.
                Assert.Equal(new[] { "Metadata.dat", "SYSFW_VERSION.bin", "list.xml", "out.fv" },
                             Directory.GetFiles(run.Dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void EcFwPacksTheImage()
        {
            using (FvRun run = new FvRun())
            {
                byte[] ec = run.Image("img/ec.bin");
                // EC_FW takes only the output and the image, with no list, version file or search
                // path.
                run.Exec("ec.fv", "-FvType", "EC_FW", "img/ec.bin");

                var files = run.Files("ec.fv");
                Assert.Single(files);
                Assert.Equal(new Guid("4DC8BBB0-D3F6-4407-B46B-4B729F606DC0"), files[0].Key);
                Assert.Equal(ec, files[0].Value);
                // No Metadata.dat is written for EC_FW.
                Assert.Equal(new[] { "ec.fv" }, Directory.GetFiles(run.Dir).Select(Path.GetFileName));
            }
        }

        /// <summary>
        /// -Type is not the option's name, BIOS is not an FV_TYPE member, and UNKNOWN is a member
        /// but is still refused.
        /// </summary>
        [Theory]
        [InlineData("out.fv -Type SYS_FW", "Invalid arguments!\n\n<======== FvCreator.exe Usage")]
        [InlineData("out.fv -FvType BIOS", "Invalid FvType detected BIOS!")]
        [InlineData("out.fv -FvType UNKNOWN", "Invalid FvType: UNKNOWN")]
        public void WrongArgumentsWriteNoFv(string args, string expected)
        {
            using (FvRun run = new FvRun())
            {
                // Exec joins its arguments with spaces, so one string holding several of them
                // reaches the program as separate arguments.
                Assert.Contains(expected, run.Exec(args));
                Assert.False(File.Exists(run.PathOf("out.fv")));
            }
        }
    }
}
