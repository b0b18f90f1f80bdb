/*
 * Builds a two-channel, two-image settings object in memory, writes it to the given path with
 * DfrIO.Write, reads the same path back with DfrIO.Read and prints the file and then each image
 * through ToString. The global correction is set up once. Each image gets a Clone of it and then
 * changes the near-infrared shadow level on that Clone.
 */
using System;
using Microsoft.UltraCam.Dfr.Managed;
using Microsoft.UltraCam.DragonFly.Managed;

namespace Example
{
    /// <summary>
    /// Writes a settings file with two channels, a global correction and two images to the path
    /// given, reads it back and prints what was read.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The one argument is the output path. Any other count prints the usage line and exits
            // with code 1 before anything is written.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <file.dfr>");
                return 1;
            }

            var dfr = new DfrFile { Producer = "Example", Description = "Two images, red and near infrared" };
            dfr.ChannelMapping.Add(DfRadiometry.Usage.Red);
            dfr.ChannelMapping.Add(DfRadiometry.Usage.Nir);

            var global = new DfrRadiometricCorrection();
            global.MasterSettings.Gamma.GammaValue = 1.8;
            global.MasterSettings.Curve.CurveType = DfRadiometry.CurveType.Spline;
            global.MasterSettings.Curve.SplinePoints.Add(new DfrSplinePoint { Input = 0.0, Output = 0.0 });
            global.MasterSettings.Curve.SplinePoints.Add(new DfrSplinePoint { Input = 0.5, Output = 0.6 });
            global.MasterSettings.Curve.SplinePoints.Add(new DfrSplinePoint { Input = 1.0, Output = 1.0 });
            global.MasterSettings.Sharpening.KernelEffectMaster = 0.7f;
            global.MasterSettings.Sharpening.Kernels.AddRange(new[] { -0.1f, 1.2f, -0.1f });
            // Channel settings are keyed by the same usages as ChannelMapping and in the same
            // order, here Red then Nir. The read-back test compares those keys with the mapping.
            foreach (var usage in dfr.ChannelMapping)
            {
                global.ChannelSettings.Add(usage, new DfrSettingsChannel());
            }
            dfr.GlobalRadiometricCorrection = global;

            for (uint i = 0; i < 2; i++)
            {
                var image = new DfrImage { ImageNumber = i };
                image.DfrShot.ImageName = "Image_" + i;
                image.DfrShot.Width = 17310;
                image.DfrShot.Height = 11310;
                image.DfrRadiometricCorrection = (DfrRadiometricCorrection)global.Clone();
                // Image 0 keeps shadow 0 and image 1 gets 100. Indexing by Nir works only because
                // the loop above added a Nir entry to the global settings that were cloned.
                image.DfrRadiometricCorrection.ChannelSettings[DfRadiometry.Usage.Nir].Levels.Shadow = 100 * i;
                dfr.Images.Add(image);
            }

            DfrIO.Write(dfr, args[0]);
            // Reads the file just written into a new object, so the printout shows what came back
            // from disk rather than the object built above.
            DfrIO.Read(out DfrFile read, args[0]);
            Console.WriteLine(read);
            foreach (var image in read.Images)
            {
                Console.WriteLine(image);
            }
            return 0;
        }
    }
}
