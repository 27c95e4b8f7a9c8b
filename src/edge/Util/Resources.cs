/*
 * Image file names and sizes shared by the screens; the fields are public and can be reassigned at
 * run time.
 */
namespace edge.Util
{
    /// <summary>
    /// Image files the platform projects supply.
    /// </summary>
    public static class ImagePathResources
    {
        public static string BackgroundImagePath = "background.png";
        public static string LogoutPath = "logout.png";
    }

    public static class DoubleResources
    {
        public static double PagePadding = 10;
        public static double SignUpButtonHeight = 44;
    }
}
