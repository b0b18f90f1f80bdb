/*
 * Tests writing and reading of DfrIO. Sample builds a two-channel, two-image file, and Written and
 * Read pass bytes through temporary files. At, Value and Set find a block header key by its ASCII
 * text and read or overwrite the 4-byte value that follows it. Tests patch those values in a copy
 * of good output to build older-version and malformed files, then check the values or exception
 * messages that Read gives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.UltraCam.DragonFly.Managed;
using Xunit;

namespace Microsoft.UltraCam.Dfr.Managed.Tests
{
    // DfrIO keeps the version of the file last read in a static field, so its tests share one
    // class and do not run in parallel.
    public class DfrIOTests
    {
        #region Helpers
        private static DfrFile Sample()
        {
            // Producer and description hold non-ASCII characters, so the round trip also covers
            // text that is not plain ASCII.
            var dfr = new DfrFile { Producer = "Jürgen Müller", Description = "two images, café" };
            // Nir is mapped before Red, the reverse of enum order, so the read-back test can tell
            // whether mapping order survives.
            dfr.ChannelMapping.AddRange(new[] { DfRadiometry.Usage.Nir, DfRadiometry.Usage.Red });
            dfr.GlobalRadiometricCorrection = SettingsTests.Changed(1.2, DfRadiometry.Usage.Nir, DfRadiometry.Usage.Red);
            // Numbers 7 then 2 are out of order, so the address table test shows rows follow list
            // order, not number order.
            foreach (var number in new uint[] { 7, 2 })
            {
                var image = new DfrImage { ImageNumber = number };
                image.DfrShot.ImageName = "image" + number;
                image.DfrShot.CaptureTime = "2026-05-01 10:00:0" + number;
                image.DfrShot.Width = 100 + number;
                image.DfrShot.Exposure = 0.002f;
                image.DfrShot.ProjectionMatrixsR34 = -number;
                // Each image uses its own number as the change value, so the two images differ
                // from each other and from the global correction built with 1.2.
                image.DfrRadiometricCorrection = SettingsTests.Changed(number, DfRadiometry.Usage.Nir, DfRadiometry.Usage.Red);
                dfr.Images.Add(image);
            }
            return dfr;
        }

        private static byte[] Written(DfrFile dfr)
        {
            // GetTempFileName has already created an empty file, so Write writes over an existing
            // file.
            var path = Path.GetTempFileName();
            DfrIO.Write(dfr, path);
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return bytes;
        }

        private static DfrFile Read(byte[] bytes)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            // The finally removes the temporary file even when Read throws, which happens in every
            // case of ReadRefusesMalformedFiles.
            try
            {
                DfrIO.Read(out DfrFile dfr, path);
                return dfr;
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Offset of the value that a block header stores under the key.
        /// </summary>
        private static int At(byte[] bytes, string key)
        {
            // The value starts right after the first match of the key's bytes. For example, a
            // match at offset 10 for "@SIGN" (length 5) gives offset 15. A key that is not found
            // gives -1 plus its length, so callers must pass a key that is present.
            return bytes.AsSpan().IndexOf(Encoding.ASCII.GetBytes(key)) + key.Length;
        }

        private static uint Value(byte[] bytes, string key)
        {
            return BitConverter.ToUInt32(bytes, At(bytes, key));
        }

        private static void Set(byte[] bytes, string key, uint value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, At(bytes, key));
        }
        #endregion

        [Fact]
        public void WriteStoresHeaderAddressTableAndShots()
        {
            var dfr = Sample();
            // Set to 1 before writing, because the assertion below expects Write to set the
            // object's major version to 3.
            dfr.VersionMajor = 1;
            var bytes = Written(dfr);

            Assert.Equal(3u, dfr.VersionMajor);
            Assert.Equal(1297236292u, Value(bytes, "@SIGN"));
            Assert.Equal(3u, Value(bytes, "@VERS_MAJOR"));
            Assert.Equal(0u, Value(bytes, "@VERS_MINOR"));
            Assert.Equal((uint)bytes.Length, Value(bytes, "@FILE_SIZE"));
            // The last four bytes of the file must hold this fixed value.
            Assert.Equal(2857740885u, BitConverter.ToUInt32(bytes, bytes.Length - 4));
            Assert.Equal(2u, Value(bytes, "@NUM_CHANNELS"));
            Assert.Equal(2u, Value(bytes, "@NUM_SHOTS"));
            // Block addresses must rise in this order: meta, address table, global, shots, rad.
            Assert.True(Value(bytes, "@META_BLOCK") < Value(bytes, "@ADDR_BLOCK"));
            Assert.True(Value(bytes, "@ADDR_BLOCK") < Value(bytes, "@GLOBAL_BLOCK"));
            Assert.True(Value(bytes, "@GLOBAL_BLOCK") < Value(bytes, "@SHOTS_BLOCK"));
            Assert.True(Value(bytes, "@SHOTS_BLOCK") < Value(bytes, "@RAD_BLOCK"));

            // Each address table row is image number, shot address and rad address.
            var row = (int)Value(bytes, "@ADDR_BLOCK") + 8;
            // Rows start 8 bytes into the address block and are 12 bytes wide. Row i must hold
            // Images[i], so 7 comes before 2.
            for (var i = 0; i < 2; i++, row += 12)
            {
                var number = BitConverter.ToUInt32(bytes, row);
                var shot = (int)BitConverter.ToUInt32(bytes, row + 4);
                Assert.Equal(dfr.Images[i].ImageNumber, number);
                // A shot begins with its image name as a 4-byte length followed by that many ASCII
                // bytes.
                Assert.Equal("image" + number, Encoding.ASCII.GetString(bytes, shot + 4, BitConverter.ToInt32(bytes, shot)));
                Assert.True(BitConverter.ToUInt32(bytes, row + 8) > Value(bytes, "@RAD_BLOCK"));
            }
        }

        [Fact]
        public void ReadGivesBackWhatWasWritten()
        {
            var dfr = Sample();
            var read = Read(Written(dfr));

            // The mapping Nir, Red and the per-image channel keys must come back in order. The
            // ToString comparisons cover every other value.
            Assert.Equal(dfr.ChannelMapping, read.ChannelMapping);
            Assert.Equal(dfr.ChannelMapping, read.Images[0].DfrRadiometricCorrection.ChannelSettings.Keys);
            Assert.Equal(dfr.ToString(), read.ToString());
            Assert.Equal(dfr.Images.Select(i => i.ToString()), read.Images.Select(i => i.ToString()));
        }

        [Fact]
        public void ReadOlderMajorVersions()
        {
            var dfr = new DfrFile { GlobalRadiometricCorrection = SettingsTests.Changed(2.5) };
            var bytes = Written(dfr);
            // With no channels the global block ends in the master's sharpening (20 bytes with one
            // kernel) and the two MBC flags, right before the shots block.
            foreach (var (major, cut) in new[] { (2u, 2), (1u, 22) })
            {
                // Version 2 lacks the two MBC flag bytes, and version 1 also lacks the 20
                // sharpening bytes, so 2 + 20 = 22. The bytes are cut just before the shots block.
                var shots = (int)Value(bytes, "@SHOTS_BLOCK");
                var old = bytes.Take(shots - cut).Concat(bytes.Skip(shots)).ToArray();
                // Shots, rad and file size all lie after the cut, so each stored address or size
                // is lowered by the cut length.
                Set(old, "@VERS_MAJOR", major);
                foreach (var key in new[] { "@SHOTS_BLOCK", "@RAD_BLOCK", "@FILE_SIZE" })
                    Set(old, key, Value(old, key) - (uint)cut);

                var read = Read(old);
                // Read must report the older version and fill in missing parts. Sharpening effect
                // is 0 for version 1 and both MBC flags are false, while gamma and MBC K still
                // read 2.5.
                Assert.Equal(major, read.VersionMajor);
                Assert.Equal(2.5, read.GlobalRadiometricCorrection.MasterSettings.Gamma.GammaValue);
                Assert.Equal(2.5, read.GlobalRadiometricCorrection.MasterSettings.MBC.K);
                Assert.Equal(major == 2 ? 2.5f : 0f, read.GlobalRadiometricCorrection.MasterSettings.Sharpening.KernelEffectMaster);
                Assert.False(read.GlobalRadiometricCorrection.UseMbc);
                Assert.False(read.GlobalRadiometricCorrection.UseExpHazeWithoutMbc);
            }
        }

        [Fact]
        public void ReadRefusesMalformedFiles()
        {
            var good = Written(Sample());
            // Overwriting the byte just before a key's value changes the key's last character, so
            // the key text is no longer found. Byte 12 of the address block is the low byte of the
            // first row's shot address.
            var cases = new List<(string, Action<byte[]>)>
            {
                ("Invalid file signature!", b => Set(b, "@SIGN", 1)),
                ("Cannot find version informations", b => b[At(b, "@VERS_MAJOR") - 1] = (byte)'X'),
                ("File version 4.0 not supported.", b => Set(b, "@VERS_MAJOR", 4)),
                ("Cannot find meta informations", b => b[At(b, "@META_BLOCK") - 1] = (byte)'X'),
                ("Invalid filesize!", b => Set(b, "@FILE_SIZE", (uint)b.Length + 1)),
                ("Invalid image addr links!", b => b[Value(b, "@ADDR_BLOCK") + 12]++),
            };
            foreach (var (message, change) in cases)
            {
                // Each case damages a fresh copy of the same good file in one place only.
                var bad = (byte[])good.Clone();
                change(bad);
                // Assert.Throws needs the exact type Exception, not a subclass, and the message
                // must match in full.
                Assert.Equal(message, Assert.Throws<Exception>(() => Read(bad)).Message);
            }
        }
    }
}
