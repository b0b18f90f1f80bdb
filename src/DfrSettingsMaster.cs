/*
 * A master adjustment set with the same gamma, levels, MBC and curve parts as the per-channel set,
 * plus sharpening. Clone builds a new instance and replaces all five parts with clones of the
 * originals, so changes to the copy never reach the source's parts.
 */
using System;

namespace Microsoft.UltraCam.Dfr.Managed
{
    // Master = single settings that are applied to all channels (RGBNP). 

    public class DfrSettingsMaster : ICloneable
    {
        #region Constructors

        public DfrSettingsMaster()
        {
            Gamma = new Gamma();
            Levels = new Levels();
            MBC = new MBC();
            Curve = new Curve();
            // Sharpening exists only in this master set; the per-channel set has no such part.
            Sharpening = new Sharpening();
        }
        #endregion

        #region Public

        public override string ToString()
        {
            return String.Format("DfrSettingsMaster:\n{0}\n{1}\n{2}\n{3}\n{4}\n", Gamma.ToString(), Levels.ToString(), MBC.ToString(),
                Curve.ToString(), Sharpening.ToString());
        }

        public object Clone()
        {
            var c = new DfrSettingsMaster();
            c.Curve = (Curve)Curve.Clone();
            c.MBC = (MBC)MBC.Clone();
            c.Gamma = (Gamma)Gamma.Clone();
            c.Levels = (Levels)Levels.Clone();
            c.Sharpening = (Sharpening)Sharpening.Clone();
            return c;
        }
        #endregion

        public Gamma Gamma;
        public Levels Levels;
        public MBC MBC;
        public Curve Curve;
        public Sharpening Sharpening;
    }
}
