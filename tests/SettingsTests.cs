/*
 * Tests the radiometric correction settings. Change and Changed build corrections whose parts all
 * differ from their defaults, and they set each channel's highlight from its usage so channels can
 * be told apart. The tests check Reset, Copy, Clone, SetData, MBC defaults and ToString against
 * these corrections. Most comparisons go through ToString, so two parts count as equal when their
 * text matches.
 */
using System;
using System.Linq;
using Microsoft.UltraCam.DragonFly.Managed;
using Xunit;

namespace Microsoft.UltraCam.Dfr.Managed.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Changes every part of the correction in place; the highlight of each channel tells its
        /// usage.
        /// </summary>
        internal static void Change(DfrRadiometricCorrection corr, double value)
        {
            var master = corr.MasterSettings;
            // Sharpening exists only on the master, so it is changed outside the loop. A kernel is
            // appended, not replaced, so calling Change twice leaves two kernels.
            master.Sharpening.KernelEffectMaster = (float)value;
            master.Sharpening.Kernels.Add((float)value);
            // The master joins the channels with highlight 0, and a channel's highlight is its
            // usage value plus 1, for example Red 1 and Pan 5. No channel can then match the
            // master or another channel.
            var parts = corr.ChannelSettings.Select(c => (c.Value.Gamma, c.Value.Levels, c.Value.MBC, c.Value.Curve, (uint)c.Key + 1))
                .Append((master.Gamma, master.Levels, master.MBC, master.Curve, 0u));
            foreach (var (gamma, levels, mbc, curve, highlight) in parts)
            {
                gamma.GammaValue = value;
                // The cast truncates, so 1.2 gives shadow 1 and 9 gives 9.
                levels.Shadow = (uint)value;
                levels.Highlight = highlight;
                mbc.K = value;
                curve.CurveType = DfRadiometry.CurveType.Spline;
                // Adds one spline point at (value, value). Tests read SplinePoints[0].Input to see
                // which value a curve came from.
                curve.SplinePoints.Add(new DfrSplinePoint { Input = value, Output = value });
            }
        }

        /// <summary>
        /// A correction with the given channels whose every part differs from its defaults.
        /// </summary>
        internal static DfrRadiometricCorrection Changed(double value, params DfRadiometry.Usage[] channels)
        {
            // Both flags are true so the clone and version tests can see whether each one
            // survives.
            var corr = new DfrRadiometricCorrection { UseMbc = true, UseExpHazeWithoutMbc = true };
            foreach (var usage in channels)
            {
                corr.ChannelSettings.Add(usage, new DfrSettingsChannel());
            }
            Change(corr, value);
            return corr;
        }

        [Fact]
        public void ResetRestoresChosenPartsAndClearsChannelMbc()
        {
            var corr = Changed(9, DfRadiometry.Usage.Red, DfRadiometry.Usage.Green);
            // With gamma: false, gamma must stay 9 everywhere and master MBC K stays 9. Curve and
            // levels must be back to defaults, and every channel MBC must be back to defaults.
            corr.Reset(gamma: false);

            Assert.Equal(9, corr.MasterSettings.Gamma.GammaValue);
            Assert.Equal(9, corr.MasterSettings.MBC.K);
            Assert.Equal(new Curve().ToString(), corr.MasterSettings.Curve.ToString());
            Assert.Equal(new Levels().ToString(), corr.MasterSettings.Levels.ToString());
            foreach (var channel in corr.ChannelSettings.Values)
            {
                Assert.Equal(9, channel.Gamma.GammaValue);
                Assert.Equal(new Curve().ToString(), channel.Curve.ToString());
                Assert.Equal(new Levels().ToString(), channel.Levels.ToString());
                Assert.True(MBC.HasDefaultValues(channel.MBC));
            }
        }

        [Fact]
        public void CopyChangesOnlyTheChosenPartsOfTheTarget()
        {
            var source = Changed(9, DfRadiometry.Usage.Red, DfRadiometry.Usage.Green);
            // Channels are matched by position, not by usage.
            var target = Changed(7, DfRadiometry.Usage.Blue, DfRadiometry.Usage.Nir);
            // With curve: false, target curves stay at 7 while gamma and levels become 9. Master
            // MBC stays 7, target channel MBC ends at defaults, and the source channels keep K 9.
            source.Copy(ref target, curve: false);

            var pairs = new[] { (source.MasterSettings.Gamma, target.MasterSettings.Gamma) }
                .Concat(source.ChannelSettings.Values.Zip(target.ChannelSettings.Values, (s, t) => (s.Gamma, t.Gamma)));
            foreach (var (from, to) in pairs)
            {
                // The target must receive its own gamma objects, not references to the source's.
                Assert.NotSame(from, to);
                Assert.Equal(9, to.GammaValue);
            }
            Assert.Equal(9u, target.MasterSettings.Levels.Shadow);
            Assert.Equal(7, target.MasterSettings.Curve.SplinePoints[0].Input);
            Assert.Equal(7, target.MasterSettings.MBC.K);
            foreach (var channel in target.ChannelSettings.Values)
            {
                Assert.Equal(9u, channel.Levels.Shadow);
                Assert.Equal(7, channel.Curve.SplinePoints[0].Input);
                Assert.True(MBC.HasDefaultValues(channel.MBC));
            }
            Assert.All(source.ChannelSettings.Values, c => Assert.Equal(9, c.MBC.K));

            // The target has one channel against the source's two, so Copy must leave it exactly
            // as it was.
            var other = Changed(7, DfRadiometry.Usage.Red);
            var before = other.ToString();
            source.Copy(ref other);
            Assert.Equal(before, other.ToString());
        }

        [Fact]
        public void CloneSharesNoMutablePart()
        {
            var corr = Changed(9, DfRadiometry.Usage.Red, DfRadiometry.Usage.Pan);
            var before = corr.ToString();
            // The clone must keep both flags and share nothing with the original: changing the
            // clone with 5 leaves the original's text unchanged.
            var clone = (DfrRadiometricCorrection)corr.Clone();

            Assert.Equal(before, clone.ToString());
            Assert.True(clone.UseMbc);
            Assert.True(clone.UseExpHazeWithoutMbc);
            Change(clone, 5);
            Assert.Equal(before, corr.ToString());
        }

        [Fact]
        public void SetDataCopiesEveryFieldAndRefusesOtherTypes()
        {
            // With no channels, Changed(9) yields a master with K 9. E, A, Dt and Offset are set
            // too, so every MBC field is checked.
            var source = Changed(9).MasterSettings;
            source.MBC.E = 2;
            source.MBC.A = 3;
            source.MBC.Dt = 4;
            source.MBC.Offset = 5;
            var target = new DfrSettingsMaster();
            // Keeping these references shows SetData fills the existing SplinePoints and Kernels
            // lists rather than swapping in new ones.
            var points = target.Curve.SplinePoints;
            var kernels = target.Sharpening.Kernels;

            target.Gamma.SetData(source.Gamma);
            target.Levels.SetData(source.Levels);
            target.MBC.SetData(source.MBC);
            target.Curve.SetData(source.Curve);
            target.Sharpening.SetData(source.Sharpening);

            Assert.Equal(source.ToString(), target.ToString());
            Assert.Same(points, target.Curve.SplinePoints);
            Assert.Same(kernels, target.Sharpening.Kernels);
            var setters = new Action<object>[] { target.Gamma.SetData, target.Levels.SetData, target.MBC.SetData, target.Curve.SetData, target.Sharpening.SetData };
            foreach (var setData in setters)
            {
                // Both null and an object of another type must throw InvalidOperationException
                // from each SetData.
                Assert.Throws<InvalidOperationException>(() => setData(null));
                Assert.Throws<InvalidOperationException>(() => setData(new DfrShot()));
            }
        }

        [Fact]
        public void MbcInitGivesTheValuesThatCountAsDefault()
        {
            var mbc = new MBC { K = 2, E = 3, A = 4, Dt = 5, Offset = 6 };
            Assert.False(MBC.HasDefaultValues(mbc));
            // Init on a default MBC writes the default values K 1, E 1, A 0, Dt 1 and Offset 0
            // into the instance passed to it.
            new MBC().Init(mbc);
            Assert.True(MBC.HasDefaultValues(mbc));
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 1.0, 0.0 }, new[] { mbc.K, mbc.E, mbc.A, mbc.Dt, mbc.Offset });

            // Each lambda moves exactly one field off its default, so HasDefaultValues must check
            // all five fields.
            var changes = new Action<MBC>[] { m => m.K = 0, m => m.E = 0, m => m.A = 1, m => m.Dt = 0, m => m.Offset = 1 };
            foreach (var change in changes)
            {
                var changed = new MBC();
                change(changed);
                Assert.False(MBC.HasDefaultValues(changed));
            }
        }

        [Fact]
        public void ToStringShowsEveryPart()
        {
            var dfr = new DfrFile { Producer = "producer" };
            dfr.ChannelMapping.Add(DfRadiometry.Usage.Red);
            // With no global correction set, ToString prints NONE for it.
            Assert.Contains("GlobalRadCorr: NONE", dfr.ToString());

            dfr.GlobalRadiometricCorrection = Changed(9, DfRadiometry.Usage.Red);
            var image = new DfrImage { ImageNumber = 4 };
            image.DfrShot.ImageName = "image4";
            var text = dfr.ToString() + image.ToString();
            // The fragments include column padding, so changing the spacing in ToString fails this
            // test. A new shot must print ProjectionMatrixsR33 as 1.
            var parts = new[]
            {
                "Producer:      producer", "Channels:      Red", "DfrRadCorr:", "Use MBC              : True",
                "DfrSettingsMaster:", "Red: DfrSettingsChannel:", "GammaValue: 9", "Shadow:    9", "K:      9",
                "CurveType:    Spline", "Input:  9", "Kernels:      9", "CameraType:   Undefined",
                "ImageNumber: 4", "ImageName (RecordGuid): image4", "ProjectionMatrixsR33:   1",
            };
            Assert.All(parts, part => Assert.Contains(part, text));
        }
    }
}
