/*
 * One image entry pairing an image number with its shot and its own radiometric correction. The
 * constructor creates both objects, so ToString can print them without null checks.
 */
using System;

namespace Microsoft.UltraCam.Dfr.Managed
{
    public class DfrImage
    {

        public DfrImage()
        {
            ImageNumber = 0;
            DfrShot = new DfrShot();
            DfrRadiometricCorrection = new DfrRadiometricCorrection();
        }

        public override string ToString()
        {
            return String.Format("DfrImage:\n ImageNumber: {0}\n {1}\n {2}\n",
                ImageNumber.ToString(), DfrShot.ToString(), DfrRadiometricCorrection.ToString());
        }

        public uint ImageNumber;
        public DfrShot DfrShot;
        public DfrRadiometricCorrection DfrRadiometricCorrection;
    }
}
