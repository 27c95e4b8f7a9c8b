/*
 * Bindable state for the list of current ropings and for one roping's carousel: the select and
 * refresh commands, the fetched details, teams, partners and update time, and the pages and theme
 * font. Data, TeamList, LastUpdated, PartnerLists and Partners raise change notifications; Pages,
 * Theme, Ticks and Poll do not.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using edge.Model;
using Xamarin.Forms;

namespace edge.ViewModel
{
	/// <summary>
	/// Serves both the list of current ropings and the carousel of one roping's pages.
	/// </summary>
	public class LiveRopingsVM : BaseModel
	{
		WatchInfo data;
		List<TeamCowboy> teamList;
		string lastUpdated;
		List<PartnerList> partnerLists;
		List<Partner> partners;

		public SimpleCommand OnSelectRopingCommand { get; } = new SimpleCommand();
		public ICommand OnRefreshCommand { get; set; }
		public ObservableCollection<LiveRoping> LiveRopings { get; } = new ObservableCollection<LiveRoping>();

		public List<ContentPage> Pages { get; set; }
		public Theme Theme { get; set; }
		/// <summary>
		/// Null while Theme is unset.
		/// </summary>
		public string SymbolFont => Theme?.SymbolFont;
		/// <summary>
		/// Also notifies TeamsInRoping, which is computed from data and has no setter of its own.
		/// </summary>
		public WatchInfo Data { get { return data; } set { data = value; OnPropertyChanged(); OnPropertyChanged(nameof(TeamsInRoping)); } }
		/// <summary>
		/// 0 until details arrive.
		/// </summary>
		public int TeamsInRoping => data?.TeamsInRoping ?? 0;
		public List<TeamCowboy> TeamList { get { return teamList; } set { teamList = value; OnPropertyChanged(); } }
		public string LastUpdated { get { return lastUpdated; } set { lastUpdated = value; OnPropertyChanged(); } }
		public List<PartnerList> PartnerLists { get { return partnerLists; } set { partnerLists = value; OnPropertyChanged(); } }
		public List<Partner> Partners { get { return partners; } set { partners = value; OnPropertyChanged(); } }
		/// <summary>
		/// Polling goes on while Poll is true.
		/// </summary>
		public int Ticks { get; set; }
		/// <summary>
		/// Starts true.
		/// </summary>
		public bool Poll { get; set; } = true;
	}
}
