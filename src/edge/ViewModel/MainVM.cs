/*
 * Main screen view model: each bindable property setter stores its value and raises
 * PropertyChanged with the property name, and the constructor prepares the associations command
 * and an empty page list.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using edge.Model;
using edge.Page;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace edge.ViewModel
{
	class MainVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		void OnPropertyChanged(string propertyName)
		{
			// Skipping the call when nothing subscribes avoids invoking a null event.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public List<ContentPage> Pages { get; private set; }
	
		/// <summary>
		/// These setters notify on every assignment, even when the new value equals the old one.
		/// </summary>
		private string name;public	string Name {	get { return name; }	set { name = value; OnPropertyChanged("Name");}}
		private string universalIDNumber;public	string UniversalIDNumber {	get { return universalIDNumber; }	set { universalIDNumber = value; OnPropertyChanged("UniversalIDNumber");}}	
		private double numberFontSize;public	double NumberFontSize {	get { return numberFontSize; }	set { numberFontSize = value; OnPropertyChanged("NumberFontSize");}}
		private ObservableCollection<ComprehensiveResults> myResults;public	ObservableCollection<ComprehensiveResults> MyResults {	get { return myResults; }	set { myResults = value; OnPropertyChanged("MyResults");}}	
		private Xamarin.Forms.View currentView;public	Xamarin.Forms.View CurrentView {	get { return currentView; }	set { currentView = value; OnPropertyChanged("CurrentView"); }}

		public SimpleCommand OnViewAssociationsCommand { get; private set; }

		public MainVM()
		{
			this.OnViewAssociationsCommand = new SimpleCommand();
			this.OnViewAssociationsCommand.OnCanExecute = parameter => { return true; };
			this.OnViewAssociationsCommand.OnExecute = parameter =>
			{
			};

			// Starts empty so callers can add pages without a null check; the private setter keeps
			// this list instance fixed while its contents can still change.
			this.Pages = new List<ContentPage>();
		}
	}
}
