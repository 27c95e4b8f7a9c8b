/*
 * Code-behind for the ropings list. The controller supplies its binding context lazily on the
 * first size change, each row's three switches record a Yes, No or Maybe answer on the bound item,
 * and list selection is cleared right away.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge
{
    public partial class FindRopingsView : ContentView
    {
        public FindRopingsView()
        {
            InitializeComponent();

            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Size changes fire on every layout, so InitializeView is called only while
            // BindingContext is still null.
            if (BindingContext == null) { App.Controller.InitializeView(this); }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

        }

        void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Acts only when the sender is a ViewCell; any other sender leaves the tap without
            // effect.
            var cell = sender as ViewCell;
            if (cell != null)
            {
                cell.ForceUpdateSize();
            }
        }
        private void Switch_Toggled_Yes(object sender, ToggledEventArgs e)
        {

            // The three toggle handlers set OwnThisRoping from whichever switch was switched on;
            // nothing is changed when the bound item is not an RDMatchCowboyInfo. The as-cast
            // throws NullReferenceException if the sender is not a Switch.
            var swVm = (sender as Switch).BindingContext as Model.RDMatchCowboyInfo;
            if (swVm != null && e.Value)
            {
                swVm.OwnThisRoping = Model.OwnRoping.Yes;
            }
        }

        private void Switch_Toggled_No(object sender, ToggledEventArgs e)
        {
            var swVm = (sender as Switch).BindingContext as Model.RDMatchCowboyInfo;
            if (swVm != null && e.Value)
            {
                swVm.OwnThisRoping = Model.OwnRoping.No;
            }

        }

        private void Switch_Toggled_Maybe(object sender, ToggledEventArgs e)
        {
            var swVm = (sender as Switch).BindingContext as Model.RDMatchCowboyInfo;
            if (swVm != null && e.Value)
            {
                swVm.OwnThisRoping = Model.OwnRoping.Maybe;
            }

        }

        private void Switch_Toggled_1(object sender, ToggledEventArgs e)
        {

        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing the selection leaves no row highlighted and lets the same row be selected
            // again.
            listView.SelectedItem = null;
        }
    }
}
