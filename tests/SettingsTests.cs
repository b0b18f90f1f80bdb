using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UltraCam.DragonFly.Managed;
using Xunit;

namespace Microsoft.UltraCam.Dfr.Managed.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// A correction whose every part differs from its defaults, with the given channels.
        /// </summary>
        private static DfrRadiometricCorrection Changed(double value, params DfRadiometry.Usage[] channels)
        {
            var corr = new DfrRadiometricCorrection { UseMbc = true, UseExpHazeWithoutMbc = true };
            var master = corr.MasterSettings;
            master.Sharpening.Kernels.Add((float)value);
            var parts = new List<(Gamma, Levels, MBC, Curve)> { (master.Gamma, master.Levels, master.MBC, master.Curve) };
            foreach (var usage in channels)
            {
                var channel = new DfrSettingsChannel();
                corr.ChannelSettings.Add(usage, channel);
                parts.Add((channel.Gamma, channel.Levels, channel.MBC, channel.Curve));
            }
            foreach (var (gamma, levels, mbc, curve) in parts)
            {
                gamma.GammaValue = value;
                levels.Shadow = (uint)value;
                mbc.K = value;
                curve.CurveType = DfRadiometry.CurveType.Spline;
                curve.SplinePoints.Add(new DfrSplinePoint { Input = value, Output = value });
            }
            return corr;
        }

        [Fact]
        public void ResetRestoresChosenPartsAndClearsChannelMbc()
        {
            var corr = Changed(9, DfRadiometry.Usage.Red, DfRadiometry.Usage.Green);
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
            source.Copy(ref target, curve: false);

            var pairs = new[] { (source.MasterSettings.Gamma, target.MasterSettings.Gamma) }
                .Concat(source.ChannelSettings.Values.Zip(target.ChannelSettings.Values, (s, t) => (s.Gamma, t.Gamma)));
            foreach (var (from, to) in pairs)
            {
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

            var other = Changed(7, DfRadiometry.Usage.Red);
            var before = other.ToString();
            source.Copy(ref other);
            Assert.Equal(before, other.ToString());
        }

        [Fact]
        public void CloneSharesNoMutablePart()
        {
            var corr = Changed(9, DfRadiometry.Usage.Red, DfRadiometry.Usage.Pan);
            var clone = (DfrRadiometricCorrection)corr.Clone();

            Assert.Equal(corr.ToString(), clone.ToString());
            Assert.True(clone.UseMbc);
            Assert.True(clone.UseExpHazeWithoutMbc);
            var masters = new[] { corr.MasterSettings, clone.MasterSettings };
            Assert.NotSame(masters[0], masters[1]);
            Assert.NotSame(masters[0].Sharpening.Kernels, masters[1].Sharpening.Kernels);
            var sets = new List<(Gamma, Levels, MBC, Curve)[]> { masters.Select(m => (m.Gamma, m.Levels, m.MBC, m.Curve)).ToArray() };
            foreach (var usage in corr.ChannelSettings.Keys)
            {
                Assert.NotSame(corr.ChannelSettings[usage], clone.ChannelSettings[usage]);
                sets.Add(new[] { corr.ChannelSettings[usage], clone.ChannelSettings[usage] }.Select(c => (c.Gamma, c.Levels, c.MBC, c.Curve)).ToArray());
            }
            foreach (var pair in sets)
            {
                Assert.NotSame(pair[0].Item1, pair[1].Item1);
                Assert.NotSame(pair[0].Item2, pair[1].Item2);
                Assert.NotSame(pair[0].Item3, pair[1].Item3);
                Assert.NotSame(pair[0].Item4, pair[1].Item4);
                Assert.NotSame(pair[0].Item4.SplinePoints, pair[1].Item4.SplinePoints);
            }
        }

        [Fact]
        public void SetDataCopiesEveryFieldAndRefusesOtherTypes()
        {
            var source = Changed(9).MasterSettings;
            source.Levels.Highlight = 99;
            source.MBC.E = 2;
            source.MBC.A = 3;
            source.MBC.Dt = 4;
            source.MBC.Offset = 5;
            source.Sharpening.KernelEffectMaster = 0.5f;
            var target = new DfrSettingsMaster();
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
                Assert.Throws<InvalidOperationException>(() => setData(null));
                Assert.Throws<InvalidOperationException>(() => setData(new DfrShot()));
            }
        }

        [Fact]
        public void MbcInitGivesTheValuesThatCountAsDefault()
        {
            var mbc = new MBC { K = 2, E = 3, A = 4, Dt = 5, Offset = 6 };
            Assert.False(MBC.HasDefaultValues(mbc));
            new MBC().Init(mbc);
            Assert.True(MBC.HasDefaultValues(mbc));
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 1.0, 0.0 }, new[] { mbc.K, mbc.E, mbc.A, mbc.Dt, mbc.Offset });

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
            Assert.Contains("GlobalRadCorr: NONE", dfr.ToString());

            dfr.GlobalRadiometricCorrection = Changed(9, DfRadiometry.Usage.Red);
            var image = new DfrImage { ImageNumber = 4 };
            image.DfrShot.ImageName = "image4";
            var text = dfr.ToString() + image.ToString();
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
