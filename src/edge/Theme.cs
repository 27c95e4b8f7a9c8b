namespace edge
{
    /// <summary>
    /// Look shared by the screens; SymbolFont draws the page indicator squares.
    /// </summary>
    public class Theme
    {
        public string SymbolFont { get; set; }
    }
}
