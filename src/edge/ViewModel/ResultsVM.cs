/*
 * Holds an observable results collection; its plain setter calls no OnPropertyChanged.
 */
using System.Collections.ObjectModel;
using edge.Model;

namespace edge.ViewModel
{
	public class ResultsVM : BaseModel
	{
		public ObservableCollection<ComprehensiveResults> MyResults { get; set; }
	}
}
