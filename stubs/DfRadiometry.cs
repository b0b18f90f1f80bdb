// Stand-in for DfRadiometry of the maker's radiometry assembly: only the members that the library
// uses. The file format stores each value as a 4-byte uint.

namespace Microsoft.UltraCam.DragonFly.Managed
{
    public class DfRadiometry
    {
        public enum CurveType
        {
            Custom,
            Spline
        }

        /// <summary>
        /// The channels a file can map: red, green, blue, near infrared and panchromatic (RGBNP).
        /// </summary>
        public enum Usage
        {
            Red,
            Green,
            Blue,
            Nir,
            Pan
        }
    }
}
