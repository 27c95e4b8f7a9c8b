/*
 * Holds a roping's key, title and state flags, and turns those flags into a status word for
 * display.
 */
namespace edge.Model
{
    public class LiveRoping
    {
        public string RopingKey {get;set;}
        public string Title { get; set; }
        public bool IsComplete { get; set; }
        public int WaitingToStart { get; set; }

        /// <summary>
        /// Text to display for the roping status
        /// </summary>
        public string IsCompleteText
        {
            get
            {
                // Pending takes priority: a WaitingToStart of exactly 1 wins even when IsComplete
                // is true, and any other value falls through.
                if (WaitingToStart == 1)
                {
                    return "Pending";
                }
                else if (IsComplete)
                {
                    return "Complete";
                }
                return "Active";
            }
        }
    }
}
