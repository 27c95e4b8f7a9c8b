using System.Collections.Generic;
using Xamarin.Forms;

namespace edge.Controller
{
    /// <summary>
    /// The views pushed by the controller; Page shows the top one.
    /// </summary>
    public class ViewStack
    {
        readonly Stack<ContentView> views = new Stack<ContentView>();

        public ContentPage Page { get; } = new ContentPage();

        public ContentView Top => views.Count > 0 ? views.Peek() : null;

        public void Push(ContentView view)
        {
            views.Push(view);
            Page.Content = view;
        }

        /// <summary>
        /// Returns null when the stack is empty.
        /// </summary>
        public ContentView Pop()
        {
            if (views.Count == 0)
                return null;
            var view = views.Pop();
            Page.Content = Top;
            return view;
        }

        public void Clear()
        {
            views.Clear();
            Page.Content = null;
        }
    }
}
