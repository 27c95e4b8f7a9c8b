/*
 * Enumerates five image placements: left, top, right, bottom and centered.
 */
namespace XLabs.Enums
{
    public enum ImageOrientation
    {
        ImageToLeft, ImageOnTop, ImageToRight, ImageOnBottom, ImageCentered
    }
}
