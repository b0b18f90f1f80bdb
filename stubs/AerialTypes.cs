// Stand-in for the camera and image type enums of the maker's aerial assembly: only the members
// that the library uses. The file format stores each value as a 4-byte uint.

namespace Microsoft.UltraCam.Aerial.Managed
{
    public enum CameraType
    {
        Undefined
    }

    public enum InfoImageType
    {
        Undefined
    }
}
