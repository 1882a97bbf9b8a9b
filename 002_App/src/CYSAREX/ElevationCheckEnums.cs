/*
 * Choices of which elevation and which face, top or bottom, to check.
 */
namespace CYSAREX
{
    public enum ElevationCheckMode
    {
        Base,
        WallTop,
        Top
    }

    public enum FaceElevationType
    {
        Top,
        Bottom
    }
}
