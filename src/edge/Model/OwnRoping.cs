namespace edge.Model
{
    /// <summary>
    /// Value used to indicate if the roping belongs to this producer
    /// </summary>
    public enum OwnRoping
    {
        /// <summary>
        /// Value when a roping is first loaded
        /// </summary>
        Maybe = 0,

        /// <summary>
        /// Value when the current producer owns this roping
        /// </summary>
        Yes = 1,

        /// <summary>
        /// Value when the current producer does not own this roping
        /// </summary>
        No = -1,
    }
}
