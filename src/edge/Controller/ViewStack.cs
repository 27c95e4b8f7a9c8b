using System.Collections.Generic;
using Xamarin.Forms;

namespace edge.Controller
{
    /// <summary>
    /// The views pushed by the controller.
    /// </summary>
    public class ViewStack
    {
        readonly Stack<ContentView> views = new Stack<ContentView>();

        public ContentView Top => views.Count > 0 ? views.Peek() : null;

        public void Push(ContentView view)
        {
            views.Push(view);
        }

        /// <summary>
        /// Returns null when the stack is empty.
        /// </summary>
        public ContentView Pop()
        {
            return views.Count == 0 ? null : views.Pop();
        }

        public void Clear()
        {
            views.Clear();
        }
    }
}
