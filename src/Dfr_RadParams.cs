// Definitions for DFR shot parameter.

using System;

namespace Microsoft.UltraCam.Dfr.Managed
{
    /// <summary>
    /// Holds the values for one shot: image size, aperture, exposure, a solar direction vector and
    /// a 3x4 projection matrix stored row by row as R11..R34. The constructor fills in neutral
    /// defaults, so a shot built without further setup is still usable.
    /// </summary>
    public class DfrShot
    {
        /// <summary>
        /// ToString labels this value as the record guid, and a null ImageName prints as empty
        /// text.
        /// </summary>
        public string ImageName;
        public string CaptureTime;
        public UInt32 Width;
        public UInt32 Height;
        public float Aperture;
        public float Exposure;
        public double SolarDirectionX;
        public double SolarDirectionY;
        public double SolarDirectionZ;
        public double ProjectionMatrixsR11;
        public double ProjectionMatrixsR12;
        public double ProjectionMatrixsR13;
        public double ProjectionMatrixsR14;
        public double ProjectionMatrixsR21;
        public double ProjectionMatrixsR22;
        public double ProjectionMatrixsR23;
        public double ProjectionMatrixsR24;
        public double ProjectionMatrixsR31;
        public double ProjectionMatrixsR32;
        public double ProjectionMatrixsR33;
        public double ProjectionMatrixsR34;

        public DfrShot()
        {
            // A new DateTime() is the default DateTime value, formatted with the current culture,
            // so this text depends on the machine's culture settings.
            CaptureTime = new DateTime().ToString();

            // Make SolarDirection pointing straight down
            SolarDirectionZ = 1.00;

            // Setting only the three diagonal entries leaves every other entry at 0, so the left
            // 3x3 block is the identity and the fourth column (R14, R24, R34) is zero.
            ProjectionMatrixsR11 = 1.0;
            ProjectionMatrixsR22 = 1.0;
            ProjectionMatrixsR33 = 1.0;
        }

        public override String ToString()
        {
            // Each number is turned to text with the current culture, so decimal separators in
            // this debug output can change between machines.
            return String.Format("DfrShot:\n" +
                                 " ImageName (RecordGuid): {0}\n" +
                                 " CaptureTime:            {1}\n" +
                                 " Width:                  {2}\n" +
                                 " Height:                 {3}\n" +
                                 " Aperture:               {4}\n" +
                                 " Exposure:               {5}\n" +
                                 " SolarDirectionX:        {6}\n" +
                                 " SolarDirectionY:        {7}\n" +
                                 " SolarDirectionZ:        {8}\n" +
                                 " ProjectionMatrixsR11:   {9}\n" +
                                 " ProjectionMatrixsR12:   {10}\n" +
                                 " ProjectionMatrixsR13:   {11}\n" +
                                 " ProjectionMatrixsR14:   {12}\n" +
                                 " ProjectionMatrixsR21:   {13}\n" +
                                 " ProjectionMatrixsR22:   {14}\n" +
                                 " ProjectionMatrixsR23:   {15}\n" +
                                 " ProjectionMatrixsR24:   {16}\n" +
                                 " ProjectionMatrixsR31:   {17}\n" +
                                 " ProjectionMatrixsR32:   {18}\n" +
                                 " ProjectionMatrixsR33:   {19}\n" +
                                 " ProjectionMatrixsR34:   {20}\n",
                             ImageName, CaptureTime.ToString(), Width.ToString(),
                             Height.ToString(), Aperture.ToString(), Exposure.ToString(),
                             SolarDirectionX.ToString(), SolarDirectionY.ToString(), SolarDirectionZ.ToString(),
                             ProjectionMatrixsR11.ToString(), ProjectionMatrixsR12.ToString(), ProjectionMatrixsR13.ToString(), ProjectionMatrixsR14.ToString(),
                             ProjectionMatrixsR21.ToString(), ProjectionMatrixsR22.ToString(), ProjectionMatrixsR23.ToString(), ProjectionMatrixsR24.ToString(),
                             ProjectionMatrixsR31.ToString(), ProjectionMatrixsR32.ToString(), ProjectionMatrixsR33.ToString(), ProjectionMatrixsR34.ToString());
        }
    }

    /// <summary>
    /// Every radiometric parameter class implements this, so it can be cloned and can have its
    /// values overwritten from another instance of the same class.
    /// </summary>
    internal interface IRadParams : ICloneable
    {
        void SetData(Object source);
    }

    public class Gamma : IRadParams, ICloneable
    {
        /// <summary>
        /// A new Gamma starts at 1.0.
        /// </summary>
        public double GammaValue;

        public Gamma()
        {
            GammaValue = 1.0;
        }

        /// <Summary>
        /// Gamma: Stream to string coercion method for Debug
        /// <Remarks>
        /// Values:
        ///  GammaValue
        /// </Remarks>
        /// </Summary>
        public override String ToString()
        {
            return String.Format("Gamma:\n GammaValue: {0}\n",
                             GammaValue.ToString());
        }

        public object Clone()
        {
            // The class has only value-type fields, so this shallow copy is fully independent of
            // the original.
            return MemberwiseClone();
        }

        public void SetData(Object source)
        {
            // A null source also fails this check and throws. An instance of a derived class
            // passes the check.
            if (!(source is Gamma))
            {
                throw new System.InvalidOperationException();
            }

            // The check above ensures this cast is never null.
            Gamma value = source as Gamma;

            // The value is copied into this existing instance rather than replacing the reference,
            // so anyone holding this object sees the new value.
            GammaValue = value.GammaValue;
        }
    }

    public class Levels : IRadParams, ICloneable
    {
        public UInt32 Shadow;
        public UInt32 Highlight;

        public Levels()
        {
            Shadow = 0;
            // 0xFFFF is 65535, the largest 16-bit value. With Shadow at 0, the defaults span the
            // full 16-bit range.
            Highlight = 0xFFFF;
        }

        /// <Summary
        /// Levels: Stream to string coercion method for Debug
        /// <Remarks>
        /// Values:
        ///  Shadow
        ///  Highlight
        /// </Remarks>
        /// </Summary>
        public override String ToString()
        {
            return String.Format("Levels:\n Shadow:    {0}\n Highlight: {1}\n",
                                 Shadow.ToString(), Highlight.ToString());
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void SetData(Object source)
        {
            if (!(source is Levels))
            {
                throw new System.InvalidOperationException();
            }

            Levels value = source as Levels;

            // Both fields are copied as given, with no check that Shadow is below Highlight.
            Shadow = value.Shadow;
            Highlight = value.Highlight;
        }
    }

    public class MBC : IRadParams, ICloneable
    {
        public double K;
        public double E;
        public double A;
        public double Dt;
        public double Offset;

        public MBC()
        {
            // The constructor hands itself to Init, so new instances get the same values that
            // HasDefaultValues later tests for.
            Init(this);
        }

        /// <Summary>
        /// MBC: Stream to string coercion method for Debug
        /// <Remarks>
        /// Values:
        ///  K, E, A, Dt, Offset
        /// </Remarks>
        /// </Summary> 
        public override String ToString()
        {
            return String.Format("MBC:\n K:      {0}\n E:      {1}\n A:      {2}\n Dt:     {3}\n Offset: {4}\n",
                                 K.ToString(), E.ToString(), A.ToString(), Dt.ToString(), Offset.ToString());
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Writes to the instance passed in, not to this one, so it can reset any MBC, including
        /// the one it is called on.
        /// </summary>
        public void Init(MBC mbc)
        {
            mbc.K = 1.0;
            mbc.E = 1.0;
            mbc.A = 0.0;
            mbc.Dt = 1.0;
            mbc.Offset = 0.0;
        }

        public void SetData(Object source)
        {
            if (!(source is MBC))
            {
                throw new System.InvalidOperationException();
            }

            // Cannot be null here, because the type check above throws for null or any other type.
            MBC value = source as MBC;

            K = value.K;
            E = value.E;
            A = value.A;
            Dt = value.Dt;
            Offset = value.Offset;
        }

        /// <summary>
        /// Compares each field for exact equality with the values Init writes. For example, K =
        /// 1.0000001 returns false. Passing null throws, since the fields are read directly.
        /// </summary>
        public static bool HasDefaultValues(MBC mbc)
        {
            // If the defaults in Init change, these values must be changed to match, or freshly
            // built instances will stop counting as default.
            if (mbc.K == 1.0 && mbc.E == 1.0 && mbc.A == 0.0 && mbc.Dt == 1.0 && mbc.Offset == 0.0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A struct, so assignment already copies Input and Output.
    /// </summary>
    public struct DfrSplinePoint : ICloneable
    {
        public double Input;
        public double Output;

        public override String ToString()
        {
            return String.Format("DfrSplinePoint:\n Input:  {0}\n Output: {1}\n",
                                 Input.ToString(), Output.ToString());
        }

        public object Clone()
        {
            // Returns a boxed copy of the struct. Callers need to unbox it back to DfrSplinePoint.
            return MemberwiseClone();
        }
    }
}
