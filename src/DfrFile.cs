/*
 * A top-level file record holding producer and description text, a major/minor version pair, an
 * optional global radiometric correction, per-image records and a channel-to-usage mapping. The
 * constructor leaves no string or list null, while the global correction starts null.
 */
using System;
using System.Collections.Generic;
using Microsoft.UltraCam.DragonFly.Managed;

namespace Microsoft.UltraCam.Dfr.Managed
{
    public class DfrFile
    {
        #region Public 
        public DfrFile()
        {
            Producer = "";
            Description = "";
            Images = new List<DfrImage>();
            ChannelMapping = new List<DfRadiometry.Usage>();
        }


        public override string ToString()
        {
            string cm = "";
            if (ChannelMapping != null)
            {
                foreach (var c in ChannelMapping)
                {
                    cm = cm + c.ToString() + " ";
                }
            }
            // Each usage is followed by one space, so two usages print as "X Y ". Only the number
            // of images is shown, not the images themselves.
            return String.Format("DfrFile:\n Producer:      {0}\n Description:   {1}\n VersionMajor:  {2}\n VersionMinor:  {3}\n #Images:       {4}\n Channels:      {5}\n GlobalRadCorr: {6}\n", 
                Producer, Description, VersionMajor.ToString(), VersionMinor.ToString(), Images.Count.ToString(), cm, 
                GlobalRadiometricCorrection != null ? GlobalRadiometricCorrection.ToString() : "NONE");
        }
        #endregion

        #region Fields
        public string Producer;
        public string Description;
        public uint VersionMajor;
        public uint VersionMinor;
        /// <summary>
        /// The constructor leaves this null, and ToString prints NONE for that case.
        /// </summary>
        public DfrRadiometricCorrection GlobalRadiometricCorrection;
        public List<DfrImage> Images;
        public List<DfRadiometry.Usage> ChannelMapping;
        #endregion
    }
}
