/*
 * Sharpening parameters: a master kernel effect value, a list of float kernel values, and camera
 * and info-image type tags. Clone copies the scalars through MemberwiseClone and gives the copy
 * its own kernel list. SetData overwrites this instance from another Sharpening but refills the
 * existing Kernels list rather than replacing it, so outside references to that list remain valid.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.UltraCam.Dfr.Managed
{
    public class Sharpening:IRadParams,ICloneable
    {
        public Sharpening()
        {
            KernelEffectMaster = 0.0f;
            Kernels = new List<float>();
            CameraType = Aerial.Managed.CameraType.Undefined;
            InfoImageType = Aerial.Managed.InfoImageType.Undefined;
        }

        public override string ToString()
        {
            string k = "";
            if (Kernels != null)
            {
                foreach (var f in Kernels)
                {
                    k = k + f.ToString() + " ";
                }
            }
            return String.Format("Sharpening:\n KernelEffectMaster: {0}\n Kernels:      {1}\n CameraType:   {2}\n InfoImageType:{3}\n", 
            KernelEffectMaster.ToString(), k, CameraType.ToString(), InfoImageType.ToString());
        }

        public object Clone()
        {
            var tmp = (Sharpening)MemberwiseClone();
            // Floats are value types, so copying the list makes the copy's kernels fully
            // independent of the source.
            tmp.Kernels = new List<float>(Kernels);
            return tmp;
        }

        public void SetData(object source)
        {
            // The type test is false for null, so null also raises InvalidOperationException.
            if (!(source is Sharpening))
                throw new System.InvalidOperationException();
            var tmp = source as Sharpening;

            KernelEffectMaster = tmp.KernelEffectMaster;
            // The snapshot is taken before Clear, so SetData(this) keeps its own kernels instead
            // of ending up empty.
            var items = tmp.Kernels.ToArray();
            Kernels.Clear();
            Kernels.AddRange(items);
            CameraType = tmp.CameraType;
            InfoImageType = tmp.InfoImageType;
        }

        public float KernelEffectMaster;
        public List<float> Kernels;
        public Aerial.Managed.CameraType CameraType;
        public Aerial.Managed.InfoImageType InfoImageType;
    }

}
