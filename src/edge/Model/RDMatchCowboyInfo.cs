/*
 * Models one roping entry for a cowboy as a bindable item, with optional nested children for
 * grouped lists. Its claim state (Yes, No or Maybe) drives three image sources: setting it raises
 * change notifications and marks one image as selected and the other two as unselected. The three
 * select commands set that state on the item passed as their parameter and then await the shared
 * static ClaimRoping delegate with it, so that delegate must be assigned before any of them runs.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace edge.Model
{
	public class RDMatchCowboyInfo : BaseModel {
		public int mainAssocCowboyId { get; set; }
		public int mainAssocId { get; set; }
		public int ropingId { get; set; }
		public string headerName { get; set; }
		public string heelerName { get; set; }
		public string title { get; set; }
		public string seriesTitle { get; set; }
		public string producer { get; set; }
		public DateTime startDate { get; set; }
		public string radioClass {get;set;}
		public int keyCounter {get;set;}
		public string backgroundColor {get;set;}
		public List<RDMatchCowboyInfo> children {get;set;}
		public string key { get; set; }
		public string fullTitle { get; set; }
		public string eventSummary { get; set; }

		public const string BELONGS_YES = "y";
		public const string BELONGS_NO = "n";
		public const string BELONGS_UNKNOWN = "u";
		public const string BELONGS_EMPTY = "";	

		private int m_keyCounter = 0;
		public bool hasChildren {
			get {
				// Null-conditional access makes a null children list yield null, and null > 0 is
				// false, so both a null and an empty list report no children.
				return (children?.Count > 0);
			}		
		}

		public string MonthYear {
			get {
				// Formats startDate as a four-digit year, a hyphen and the abbreviated month name,
				// using the current culture's month names.
				return string.Format("{0}", this.startDate.ToString("yyyy-MMM"));
			}		
		}
	
		public SimpleCommand OnShowDetails { get; private set; }
		public SimpleCommand OnSelectYes { get; private set; }
		public SimpleCommand OnSelectNo { get; private set; }
		public SimpleCommand OnSelectMaybe { get; private set; }	
		/// <summary>
		/// Static, so one delegate serves every instance; the select commands await it with the
		/// updated item, and a null delegate would make them throw.
		/// </summary>
		public static Func<RDMatchCowboyInfo, Task> ClaimRoping { get; set; }
	
		public RDMatchCowboyInfo() {
			this.OnShowDetails = new SimpleCommand() {
				OnCanExecute = (obj) => { return true; },
				OnExecute = (obj) => {
				}					
			};
			this.OnSelectYes = new SimpleCommand() {
				OnCanExecute = (obj) => { return true; },
				OnExecute = async (obj) => {
					// Acts on the command parameter rather than this instance; a parameter that is
					// not an RDMatchCowboyInfo leaves item null and the next line throws.
					RDMatchCowboyInfo item = obj as RDMatchCowboyInfo;
					item.OwnThisRoping = OwnRoping.Yes;
					await RDMatchCowboyInfo.ClaimRoping(item);
				}				
			};
			this.OnSelectNo = new SimpleCommand() {
				OnCanExecute = (obj) => { return true; },
				OnExecute = async (obj) => {
					RDMatchCowboyInfo item = obj as RDMatchCowboyInfo;
					item.OwnThisRoping = OwnRoping.No;								
					await RDMatchCowboyInfo.ClaimRoping(item);
				}				
			};
			this.OnSelectMaybe = new SimpleCommand() {
				OnCanExecute = (obj) => { return true; },
				OnExecute = async (obj) => {
					RDMatchCowboyInfo item = obj as RDMatchCowboyInfo;
					item.OwnThisRoping = OwnRoping.Maybe;								
					await RDMatchCowboyInfo.ClaimRoping(item);
				}				
			};
			// Runs the property setter once so all three images are loaded before binding; without
			// it they stay null until the first selection.
			this.OwnThisRoping = OwnRoping.Maybe;
		}

		private OwnRoping ownThisRoping;
		public OwnRoping OwnThisRoping 
		{
			get 
			{
				return ownThisRoping;
			}
			set 
			{
				this.ownThisRoping = value;
				// Notifies for OwnThisRoping before the images change, and each image setter then
				// raises its own notification. A value other than the three handled members leaves
				// the images as they were.
				this.OnPropertyChanged("OwnThisRoping");
				switch (ownThisRoping) {
					case OwnRoping.Maybe:
						this.MaybeImage = ImageSource.FromResource("edge.Resources.selgrad-slice3.png");
						this.NoImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						this.YesImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						break;
					case OwnRoping.Yes:
						this.YesImage = ImageSource.FromResource("edge.Resources.selgrad-slice3.png");
						this.NoImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						this.MaybeImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						break;
					case OwnRoping.No:
						this.NoImage = ImageSource.FromResource("edge.Resources.selgrad-slice3.png");
						this.MaybeImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						this.YesImage = ImageSource.FromResource("edge.Resources.unselgrad-slice3.png");
						break;
					default:
						break;
				}
			}
		}
	
		public bool IsYes
		{
			get
			{
				return this.ownThisRoping==OwnRoping.Yes;
			}
		}

		public bool IsNo
		{
			get
			{
				return this.ownThisRoping==OwnRoping.No;
			}
		}

		public bool IsMaybe
		{
			get
			{
				return this.ownThisRoping==OwnRoping.Maybe;
			}
		}

		private ImageSource yesImage;
		public ImageSource YesImage
		{ 
			get {
				return this.yesImage;
			}
			set
			{
				this.yesImage = value;
				this.OnPropertyChanged("YesImage");
			}
		}

		private ImageSource noImage;
		public ImageSource NoImage
		{ 
			get {
				return this.noImage;
			}
			set
			{
				this.noImage = value;
				this.OnPropertyChanged("NoImage");
			}
		}

		private ImageSource maybeImage;
		public ImageSource MaybeImage
		{ 
			get {
				return this.maybeImage;
			}
			set
			{
				this.maybeImage = value;
				this.OnPropertyChanged("MaybeImage");
			}
		}
	}
}
