namespace edge
{
    /// <summary>
    /// Kept by EmailLogin's preserved Bootstrap field; holds nothing yet.
    /// </summary>
    public class BootStrap
    {
    }
}
