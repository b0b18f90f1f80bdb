/*
 * A per-channel adjustment set bundling gamma, levels, MBC and curve parts, each created fresh by
 * the constructor. Clone builds a new instance and replaces all four parts with the originals' own
 * clones, so the copy shares no part object with the source.
 */
using System;

namespace Microsoft.UltraCam.Dfr.Managed
{
    // Channel = one settings set for each channel individually (=> 4).

    public class DfrSettingsChannel:ICloneable
    {
        #region Constructors

        public DfrSettingsChannel()
        {
            Gamma = new Gamma();
            Levels = new Levels();
            MBC = new MBC();
            Curve = new Curve();
        }
        #endregion

        #region Public
        public override string ToString()
        {
            return String.Format("DfrSettingsChannel:\n{0}\n{1}\n{2}\n{3}\n", Gamma.ToString(), Levels.ToString(), MBC.ToString(),
                Curve.ToString());
        }

        public object Clone()
        {
            // The parts this constructor creates are immediately overwritten by the clones
            // assigned below.
            var c = new DfrSettingsChannel();
            c.Curve = (Curve)Curve.Clone();
            c.MBC = (MBC)MBC.Clone();
            c.Gamma = (Gamma)Gamma.Clone();
            c.Levels = (Levels)Levels.Clone();
            return c;
        }
        #endregion

        public Gamma Gamma;
        public Levels Levels;
        public MBC MBC;
        public Curve Curve;
    }
}
