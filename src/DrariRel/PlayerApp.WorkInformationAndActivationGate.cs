/*
 * Builds the player's work-information overlay, episode navigation, the next-episode offer and the
 * activation/enrollment gate, plus a few settings and account labels. ShowWorkInformation loads an
 * entry's series hierarchy, decides whether it is one playable title or a series, and rebuilds the
 * overlay with season and episode choices and play actions. It also stores a fresh
 * EpisodeSequence, which the previous/next buttons, PlayAdjacentEpisode and OfferNextEpisode read.
 * The episodeFinishedOffered flag makes the end-of-episode offer appear once until
 * ResetEpisodeOffer clears it. ShowActivation rebuilds the gate for each step and disables the
 * Login and Shell grids until HideActivation enables them again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Linq;

namespace DrariRel {
public sealed partial class PlayerApp {

void AddLanguageSetting(StackPanel stack){
stack.Children.Add(Text(L("LANGUAGE"),12,"#A0ADBF"));
var note=Text(L("Choose your interface language."),17,"#EEF2F8");note.Margin=new Thickness(0,5,0,12);stack.Children.Add(note);
var picker=new ComboBox{Width=250,FlowDirection=FlowDirection.LeftToRight,HorizontalAlignment=HorizontalAlignment.Left,ItemsSource=new[]{"English","العربية"},SelectedIndex=UiText.IsArabic?1:0,Margin=new Thickness(0,0,0,24)};AutomationProperties.SetName(picker,L("Language"));
// The changingLanguage guard ignores selection events while it is set, and a negative index, which
// means no selection, is skipped. Index 1 maps to "ar" and anything else to "en".
picker.SelectionChanged+=(_,__)=>{if(!changingLanguage&&picker.SelectedIndex>=0)Run(()=>ChangeLanguage(picker.SelectedIndex==1?"ar":"en"));};
stack.Children.Add(picker);
}
void UpdateServerHint(){C<TextBlock>("ServerHint").Text=L(C<TextBox>("Server").Text.Trim().StartsWith("http://",StringComparison.OrdinalIgnoreCase)?"HTTP sends credentials unencrypted. Use HTTPS if your provider supports it.":"Include http:// or https:// and the port, if provided.");}
void UpdateAccountLabels(){C<TextBlock>("AccountName").Text=account==null?L("Local library"):account.Name;C<TextBlock>("AccountExpiry").Text=account==null?L("No subscription connected"):L("Expires ")+DisplayExpiration(account.Expiration);}
/// <summary>
/// Reformatting happens only in Arabic and only when the value parses exactly as "dd MMM yyyy" in
/// the invariant culture. The date is then written with the ar-AE culture. Otherwise the raw value
/// goes through L.
/// </summary>
static string DisplayExpiration(string value){DateTime parsed;return UiText.IsArabic&&DateTime.TryParseExact(value,"dd MMM yyyy",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None,out parsed)?parsed.ToString("d MMMM yyyy",System.Globalization.CultureInfo.GetCultureInfo("ar-AE")):L(value);}
/// <summary>
/// An episode number of 0 or int.MaxValue counts as missing, so those entries fall back to Detail,
/// or to the upper-cased Kind ("VIDEO" when Kind is null).
/// </summary>
static string EntryDetail(Entry entry){return entry.Kind=="episode"&&entry.EpisodeNumber>0&&entry.EpisodeNumber!=int.MaxValue?UiText.Format("Season {0} · Episode {1}",entry.SeasonNumber,entry.EpisodeNumber):L(string.IsNullOrEmpty(entry.Detail)?(entry.Kind??"VIDEO").ToUpperInvariant():entry.Detail);}
bool EpisodeOfferVisible{get{return episodeOffer!=null&&episodeOffer.Visibility==Visibility.Visible;}}
void AddEpisodeNavigation(Panel buttons,Entry entry){
// The fields are cleared first so that, for non-episodes, RefreshEpisodeNavigation sees nulls and
// does nothing.
previousEpisodeButton=nextEpisodeButton=null;
if(entry.Kind!="episode")return;
var previous=IconButton("previousEpisode",L("Previous episode"),()=>PlayAdjacentEpisode(-1),false);
var next=IconButton("nextEpisode",L("Next episode"),()=>PlayAdjacentEpisode(1),false);
previousEpisodeButton=previous;nextEpisodeButton=next;
RefreshEpisodeNavigation(entry);buttons.Children.Add(previous);buttons.Children.Add(next);
}
void RefreshEpisodeNavigation(Entry entry){
if(previousEpisodeButton==null||nextEpisodeButton==null)return;
// Each button is enabled only when the sequence has a neighbour in that direction.
previousEpisodeButton.IsEnabled=episodeSequence!=null&&episodeSequence.Adjacent(entry,-1)!=null;
nextEpisodeButton.IsEnabled=episodeSequence!=null&&episodeSequence.Adjacent(entry,1)!=null;
}
/// <summary>
/// This returns a completed task without playing when there is no main slot, no sequence or no
/// neighbour.
/// </summary>
Task PlayAdjacentEpisode(int direction){var target=mainSlot==null||episodeSequence==null?null:episodeSequence.Adjacent(mainSlot.Entry,direction);return target==null?Task.FromResult(0):PlayEpisode(target);}
Task PlayEpisode(Entry entry){
if(entry==null||entry.Kind!="episode")return Task.FromResult(0);
// The offer is reset before playback so that the end of the new episode can offer again.
ResetEpisodeOffer();
// Without a player (from the information overlay) the episode opens the player.
return mainSlot==null?OpenEntry(entry):PlaySlot(mainSlot,entry);
}
void ResetEpisodeOffer(){episodeFinishedOffered=false;if(episodeOffer!=null)episodeOffer.Visibility=Visibility.Collapsed;}
/// <summary>
/// This runs at most once per episode because of episodeFinishedOffered. It does nothing unless the
/// main slot is playing an episode.
/// </summary>
void OfferNextEpisode(){if(episodeFinishedOffered||episodeOffer==null||mainSlot==null||mainSlot.Entry==null||mainSlot.Entry.Kind!="episode")return;
episodeFinishedOffered=true;
var next=episodeSequence==null?null:episodeSequence.Adjacent(mainSlot.Entry,1);
var panel=new StackPanel{FlowDirection=Window.FlowDirection};
var heading=Text(L("Episode finished"),18,"#EEF2F8");heading.FontWeight=FontWeights.SemiBold;panel.Children.Add(heading);
// There are three cases: a known next episode, a sequence with no next episode (the last one), or
// no sequence at all.
var detail=Text(next!=null?L("Up next")+": "+next.Name:episodeSequence!=null?L("This is the last available episode."):L("Episode navigation is unavailable. You can still play this episode."),13,"#A0ADBF");detail.Margin=new Thickness(0,6,0,10);panel.Children.Add(detail);
if(next!=null){var notice=Text(L("The next episode will only start when you press Play."),12,"#A0ADBF");notice.Margin=new Thickness(0,0,0,10);panel.Children.Add(notice);}
var actions=Row();
if(next!=null)actions.Children.Add(Button(L("Play next episode"),()=>PlayEpisode(next),true));
else actions.Children.Add(Button(L("Replay episode"),()=>PlaySlot(mainSlot,mainSlot.Entry),true));
// Not now only collapses the panel and leaves the flag set, so the offer stays hidden until
// ResetEpisodeOffer runs.
actions.Children.Add(Button(L("Not now"),()=>{episodeOffer.Visibility=Visibility.Collapsed;return Task.FromResult(0);},false));
panel.Children.Add(actions);
episodeOffer.Child=panel;episodeOffer.Visibility=Visibility.Visible;
if(fullscreen)RevealImmersiveControls();
}
/// <summary>
/// Returns empty for live entries or a duration of 0 or less. At one hour or more, whole total
/// hours precede ":mm:ss", so 5400 s gives "1:30:00" and 90000 s gives "25:00:00". Shorter
/// durations give "mm:ss", so 95 s gives "01:35".
/// </summary>
static string DurationLabel(Entry e){return e.DurationSeconds<=0||e.Kind=="live"?"":TimeSpan.FromSeconds(e.DurationSeconds).TotalHours>=1?((int)TimeSpan.FromSeconds(e.DurationSeconds).TotalHours)+TimeSpan.FromSeconds(e.DurationSeconds).ToString("\\:mm\\:ss"):TimeSpan.FromSeconds(e.DurationSeconds).ToString("mm\\:ss");}
static string SeasonLabel(int number,string supplied){
// A supplied group name is kept unless it is blank or just a generic label such as "Season 3",
// "part-2" or "Season: 4". Those are replaced by the localized built label.
if(!string.IsNullOrWhiteSpace(supplied)&&!System.Text.RegularExpressions.Regex.IsMatch(supplied,"^(Season|Part)\\s*[-:]?\\s*\\d+$",System.Text.RegularExpressions.RegexOptions.IgnoreCase))return supplied;
return number==0?A("Specials","حلقات خاصة"):A("Season / Part ","الموسم / الجزء ")+number;
}
async Task ShowWorkInformation(Entry entry){
ShowInformationLoading();
if(entry.Kind=="episode"){
await EnrichSeriesAsync(entry);
var thumb=entry.Thumb;
if(string.IsNullOrEmpty(thumb))thumb=entry.Artwork;
var meta=new List<string>();
var rating=StarRating(entry.Rating);
if(rating!=null)meta.Add(rating);
// Release years from 0 to 99 are read as two-digit years after 2000, so 24 shows as 2024. Other
// values are left out.
if(0<=entry.ReleaseYear&&entry.ReleaseYear<=99)meta.Add((2000+entry.ReleaseYear).ToString());
var length=DurationLabel(entry);if(length.Length>0)meta.Add(length);
var synopsis=entry.Plot.Length==0?A("No description is available for this work.","لا يتوفر وصف لهذا العمل."):L(entry.Plot);
ShowEpisodeInformation(A("Series information","معلومات المسلسل"),LocalizedName(entry),string.IsNullOrEmpty(thumb)?null:thumb,synopsis,meta);return;
}
var entries=new List<Entry>();entries.Add(null);
await LoadSeriesHierarchyAsync(entry,entries);
// entries[0] is a null placeholder, so hierarchy results start at index 1. A row with the same
// key that is an episode is preferred; otherwise a series, the container, yields no selection and
// a movie selects itself.
Entry selected=entries.Skip(1).FirstOrDefault(candidate=>candidate.Kind=="episode"&&candidate.Key==entry.Key)??(entry.Kind=="series"?null:entry);
// A series row with a stream extension but no matching episode is treated as a playable title. A
// copy of its fields is made and appended so that it becomes the selection.
if(selected==null&&!string.IsNullOrEmpty(entry.Extension)){selected=new Entry{Name=entry.Name,Stream=entry.Stream,Group=entry.Group,Kind=entry.Kind,Extension=entry.Extension,Thumb=entry.Thumb,EpisodeNumber=entry.EpisodeNumber,SeasonNumber=entry.SeasonNumber,DurationSeconds=entry.DurationSeconds,Plot=entry.Plot,DetailLoaded=entry.DetailLoaded,Detail=entry.Detail,ReleaseYear=entry.ReleaseYear,Rating=entry.Rating};entries.Add(selected);}
// An entry with season 0 and episode int.MaxValue that has nothing selected ends the method here,
// and no overlay content is built.
if(selected==null&&entry.SeasonNumber==0&&entry.EpisodeNumber==int.MaxValue)return;
var thumbSource=selected==null?null:selected.Thumb;
if(string.IsNullOrEmpty(thumbSource))thumbSource=entry.Artwork;
// For a series, the first hierarchy row supplies the name, plot and data context. This can be null
// when the hierarchy is empty.
Entry target=selected??entries.Skip(1).FirstOrDefault();
string description=string.IsNullOrWhiteSpace(target==null?"":target.Plot)?A("No description is available for this Series.","لا يتوفر وصف لهذا المسلسل."):L(target.Plot);
// Single means one playable title, a movie, rather than a series with its seasons. Then a Play
// button replaces the season list.
bool single=selected!=null;
// The width is the window width less 48, clamped to between 560 and 1180. A 1000-wide window gives
// 952, and a 400-wide window gives 560.
var content=new StackPanel{HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center,FlowDirection=Window.FlowDirection,Width=Math.Min(1180,Math.Max(560,Window.ActualWidth-48))};
var hero=new Grid{Height=260,Margin=new Thickness(0,0,0,22)};hero.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(230)});hero.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(18)});hero.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
var poster=EntryPosterVisual(thumbSource,null,9);NameAsPoster(poster);poster.Width=230;poster.Height=260;content.DataContext=target;content.SetValue(System.Windows.Automation.AutomationProperties.NameProperty,LocalizedName(target));
hero.Children.Add(poster);
var summary=new StackPanel{VerticalAlignment=VerticalAlignment.Center};Grid.SetColumn(summary,2);
summary.Children.Add(Text(LocalizedName(target),23,"#EEF2F8"));
var badges=new List<Border>();
var duration=DurationLabel(entry);if(duration.Length>0)badges.Add(LibraryBadge(duration,"3A4458DD","DDE4EF"));
// Rating, release date and genre come from the provider's information.
if(entry.Information!=null)foreach(var fact in new[]{StarRating(entry.Information.Rating),entry.Information.ReleaseDate,entry.Information.Genre})if(!string.IsNullOrWhiteSpace(fact))badges.Add(LibraryBadge(fact,"3A4458DD","DDE4EF"));
// Badges are laid out in horizontal rows of three, so five badges give a row of three and a row of
// two.
for(int i=0;i<badges.Count;i+=3){var row=new StackPanel{Orientation=Orientation.Horizontal};for(int j=i;j<Math.Min(i+3,badges.Count);j++)row.Children.Add(badges[j]);summary.Children.Add(row);}
hero.Children.Add(summary);content.Children.Add(hero);AddInformationSection(content,A("Description","الوصف"),description,false,null,null);
if(entry.Information!=null){AddInformationSection(content,A("Director","الإخراج"),entry.Information.Director,false,null,null);AddInformationSection(content,A("Cast","بطولة"),entry.Information.Cast,false,null,null);}
var choices=new StackPanel();
if(!single){
 var seasons=new StackPanel();
 // The null placeholder must be removed before the sequence is built and the list is queried,
 // since the lambdas below read candidate.Kind.
 entries.Remove(null);
 episodeSequence=new EpisodeSequence(entries);
 // Seasons at 0 or below are grouped with season 1, as EpisodeSequence orders them.
 foreach(int season in entries.Where(candidate=>candidate.Kind=="episode").Select(candidate=>Math.Max(candidate.SeasonNumber,1)).Distinct()){
  var button=Button(SeasonLabel(season,entries.First(candidate=>candidate.Kind=="episode"&&Math.Max(candidate.SeasonNumber,1)==season).Group),()=>{
   var panel=new StackPanel();
   foreach(var episode in entries.Where(candidate=>candidate.Kind=="episode"&&Math.Max(candidate.SeasonNumber,1)==season).OrderByDescending(candidate=>candidate.EpisodeNumber)){
    // An episode numbered int.MaxValue is shown as one past the highest real number in its raw
    // season. With episodes 1, 2 and 5 it shows as Episode 6, and with no numbered episodes it
    // shows as Episode 1. Ordering is descending, so such an episode is listed first.
    string episodeNumber=(episode.EpisodeNumber==int.MaxValue?entries.Where(candidate=>candidate.SeasonNumber==episode.SeasonNumber&&candidate.EpisodeNumber!=int.MaxValue).Select(candidate=>candidate.EpisodeNumber).DefaultIfEmpty(0).Max()+1:episode.EpisodeNumber).ToString();int number=0;
    string label=int.TryParse(episodeNumber,out number)?A("Episode ","الحلقة ")+number+" — "+episode.Name:episode.Name;
    // Selecting a row reopens this method with the episode, which takes the episode branch above.
    var row=Button(label,()=>ShowWorkInformation(episode),false);row.Style=(Style)Window.FindResource("Row");row.HorizontalContentAlignment=HorizontalAlignment.Left;SetStaticName(row,label);panel.Children.Add(row);
   }
   choices.Children.Clear();
   // Back reopens the information for the first non-episode entry in the hierarchy, which rebuilds
   // the season list.
   var back=Button(A("Back to seasons","العودة إلى المواسم"),()=>ShowWorkInformation(entries.First(candidate=>candidate!=null&&candidate.Kind!="episode")),false);back.Style=(Style)Window.FindResource("Row");back.HorizontalContentAlignment=HorizontalAlignment.Left;SetStaticName(back,A("Back to seasons","العودة إلى المواسم"));choices.Children.Add(back);choices.Children.Add(panel);
   // This moves focus to the Back button, the first control in choices.
   if(choices.Children.Count>0&&choices.Children[0] is DependencyObject)choices.Children.OfType<System.Windows.Controls.Control>().FirstOrDefault()?.Focus();
   return Task.FromResult(0);
  },false);
  button.Style=(Style)Window.FindResource("Row");button.HorizontalContentAlignment=HorizontalAlignment.Left;SetStaticName(button,SeasonLabel(season,entries.First(candidate=>candidate.Kind=="episode"&&Math.Max(candidate.SeasonNumber,1)==season).Group));seasons.Children.Add(button);
 }
 choices.Children.Add(seasons);content.Children.Add(choices);
}
var actions=Row();actions.Margin=new Thickness(0,22,0,0);
if(target!=null){
 if(single)actions.Children.Add(Button(L("Play"),()=>OpenEntry(target),true));
 if(single){var download=Button(A("Download to watch offline","تحميل للمشاهدة دون اتصال"),()=>StartDownload(target),false);BindDownloadButton(download,target,false);actions.Children.Add(download);}
 // Series actions need a non-empty sequence. Continue is used when ContinueEpisode finds
 // something, and Play last uses the sequence's final entry.
 if(!single&&episodeSequence!=null&&episodeSequence.Count>0){
  // Continue plays ContinueEpisode. Otherwise playback starts from the first entry.
  var continueWatching=ContinueEpisode();
  var firstLabel=continueWatching!=null?L("Continue"):L("Play first");
  var firstTarget=continueWatching??episodeSequence.Entries.First();

  if(!single) actions.Children.Add(Button(firstLabel,()=>PlayEpisode(firstTarget),true));
  actions.Children.Add(Button(A("Play last","تشغيل الأخيرة"),()=>PlayEpisode(episodeSequence.Entries.Last()),false));
 }
 // Slot indexes 0 and 1 correspond to the above and below players.
 actions.Children.Add(Button(L("Play on above"),()=>PlaySlot(0,target),false));actions.Children.Add(Button(L("Play on below"),()=>PlaySlot(1,target),false));
}
actions.Children.Add(Button(A("Close","إغلاق"),CloseWorkInformation,false));
content.Children.Add(actions);
// In fullscreen, the main slot's host is hidden and both overlay layers get black backgrounds so
// the player does not show through.
if(fullscreen){informationSurface.Background=Brushes.Black;informationOverlay.Background=Brushes.Black;mainSlot.Host.Visibility=Visibility.Collapsed;}informationLoading.Visibility=Visibility.Collapsed;informationScroll.Content=content;informationScroll.VerticalAlignment=VerticalAlignment.Top;informationScroll.Padding=new Thickness(0,0,0,0);RefreshInformationContentLayout();informationOverlay.Visibility=Visibility.Visible;
// Focus goes to Play for a single title. When a series was opened on itself, it goes to the season
// button whose label matches the last sequence entry's season label. Otherwise it goes to the
// first button directly inside a StackPanel child of the content.
if(single)actions.Children[0].Focus();
else if(entry.Key==target.Key&&entry.Group==target.Group&&entry.Kind==target.Kind&&episodeSequence!=null&&episodeSequence.Last!=null)choices.Children.OfType<StackPanel>().SelectMany(panel=>panel.Children.OfType<Button>()).FirstOrDefault(button=>button.Content.ToString()==SeasonLabel(Math.Max(episodeSequence.Last.SeasonNumber,1),episodeSequence.Last.Group))?.Focus();
else content.Children.OfType<StackPanel>().Where(panel=>panel!=content).SelectMany(panel=>panel.Children.OfType<Button>()).FirstOrDefault()?.Focus();
}
/// <summary>
/// Chooses between the two literal strings by UiText.IsArabic.
/// </summary>
static string A(string en,string ar){return UiText.IsArabic?ar:en;}
void InitializeActivation(string[] args){license=new EdgeLicense(dataDirectory);enrollmentDraft=license.Draft??new EnrollmentDraft{ContactKind="whatsapp",Plan="year"};Uri link;string deepLink=ValueArg(args,"--url");if(deepLink!=null&&Uri.TryCreate(deepLink,UriKind.Absolute,out link)&&link.Scheme=="edgeplayer"&&link.Host=="subscribe"){launchSubscription=true;foreach(string parameter in link.Query.TrimStart('?').Split('&')){string[] pair=parameter.Split(new[]{'='},2);if(pair.Length!=2)continue;string value=Uri.UnescapeDataString(pair[1]);if(pair[0]=="plan"&&(value=="year"||value=="two_years"||value=="lifetime"))enrollmentDraft.Plan=value;if(pair[0]=="ref"&&Regex.IsMatch(value,"^[A-Za-z0-9_-]{1,20}$"))enrollmentDraft.Referral=value;}}}
/// <summary>
/// This undoes the disabling that ShowActivation applies to the Login and Shell grids.
/// </summary>
void HideActivation(){if(activationGate!=null)activationGate.Visibility=Visibility.Collapsed;C<Grid>("Login").IsEnabled=true;C<Grid>("Shell").IsEnabled=true;}
void EnterIptvSetup(string message){HideActivation();C<Grid>("Shell").Visibility=Visibility.Collapsed;C<Grid>("Login").Visibility=Visibility.Visible;C<TextBlock>("LoginStatus").Text=message;C<TextBlock>("LoginStatus").Foreground=Brush("#72C9B4");}
/// <summary>
/// Any plan other than lifetime or two_years is shown as the one-year plan, which matches the
/// default draft.
/// </summary>
string PlanText(string plan){return plan=="lifetime"?A("Lifetime · $20","مدى العمر · 20 دولار"):plan=="two_years"?A("Two years · $10","سنتان · 10 دولارات"):A("One year · $6","سنة · 6 دولارات");}
/// <summary>
/// The action is wrapped in Run rather than called directly.
/// </summary>
Button WizardButton(string label,Func<Task> action,bool primary=false){var button=Button(label,()=>Run(action),primary);button.Margin=new Thickness(0,6,0,0);return button;}
/// <summary>
/// A null value becomes an empty box, and the label also serves as the box's automation name.
/// </summary>
TextBox FormField(StackPanel stack,string label,string value,int max=180){var text=Text(label,12,"#A0ADBF");text.Margin=new Thickness(0,5,0,5);stack.Children.Add(text);var box=new TextBox{Text=value??"",MaxLength=max,FontSize=13,MinHeight=38,VerticalContentAlignment=VerticalAlignment.Center};AutomationProperties.SetName(box,label);stack.Children.Add(box);return box;}
void Note(StackPanel panel,string value){var text=Text(value,13,"#A0ADBF");text.Margin=new Thickness(0,6,0,8);panel.Children.Add(text);}
/// <summary>
/// Each child gets an equal star column. Inner edges get 6 px each, so neighbours are 12 px apart
/// and the outer edges have none. Three children get margins (0,0,6,0), (6,0,6,0) and (6,0,0,0).
/// </summary>
Grid FormRow(params FrameworkElement[] children){var grid=new Grid{Margin=new Thickness(0,2,0,5)};for(int i=0;i<children.Length;i++){grid.ColumnDefinitions.Add(new ColumnDefinition());children[i].Margin=new Thickness(i==0?0:6,0,i==children.Length-1?0:6,0);Grid.SetColumn(children[i],i);grid.Children.Add(children[i]);}return grid;}
/// <summary>
/// Fields are copied only on the form step (0) and only from controls that exist. Contact method
/// index 1 means email, and anything else means whatsapp. Consent is true only when checked. The
/// draft is saved every time.
/// </summary>
void CaptureEnrollment(){if(enrollmentStep!=0)return;if(enrollmentName!=null)enrollmentDraft.Name=enrollmentName.Text;if(enrollmentContact!=null)enrollmentDraft.Contact=enrollmentContact.Text;if(enrollmentMethod!=null)enrollmentDraft.ContactKind=enrollmentMethod.SelectedIndex==1?"email":"whatsapp";if(enrollmentCountry!=null&&enrollmentCountry.SelectedItem is CountryChoice)enrollmentDraft.Country=((CountryChoice)enrollmentCountry.SelectedItem).code;if(enrollmentReferral!=null)enrollmentDraft.Referral=enrollmentReferral.Text;if(enrollmentConsent!=null)enrollmentDraft.Consent=enrollmentConsent.IsChecked==true;license.SaveDraft(enrollmentDraft);}
/// <summary>
/// activationReturnToSettings is set only when the gate becomes visible, so later re-renders of
/// other steps keep the original value. The step is the explicit one if given; otherwise it is 0
/// after a deep link, 2 after a submitted request, and 0 otherwise. The gate is created once,
/// cycles tab focus inside itself and is fully rebuilt on each call.
/// </summary>
void ShowActivation(int step=-1,bool fromSettings=false){if((activationGate==null||activationGate.Visibility!=Visibility.Visible)){activationReturnToSettings=fromSettings||C<Grid>("Shell").Visibility==Visibility.Visible;}if(fullscreen)ExitImmersive();enrollmentStep=step>=0?step:launchSubscription?0:license.HasSubmittedRequest?2:0;launchSubscription=false;if(activationGate==null){activationGate=new Grid{Background=Brush("#0D1118")}; KeyboardNavigation.SetTabNavigation(activationGate,KeyboardNavigationMode.Cycle);((Grid)Window.Content).Children.Add(activationGate);}C<Grid>("Login").IsEnabled=false;C<Grid>("Shell").IsEnabled=false;activationGate.Children.Clear();activationGate.Visibility=Visibility.Visible;var scroller=new ScrollViewer{VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled};var panel=new StackPanel{MaxWidth=900,Margin=new Thickness(24,20,24,24),HorizontalAlignment=HorizontalAlignment.Stretch};scroller.HorizontalContentAlignment=HorizontalAlignment.Stretch;scroller.Content=panel;activationGate.Children.Add(scroller);var top=new DockPanel();
// The language button shows the other language's name. Back goes from step 4 to step 2, hides the
// gate when the license is active, and otherwise returns to step 0.
var language=WizardButton(UiText.IsArabic?"English":"العربية",ChangeLanguageFromActivation,false);language.Margin=new Thickness(0);DockPanel.SetDock(language,Dock.Right);top.Children.Add(language);if(enrollmentStep>0||license.Active){var back=IconButton("back",A("Back","رجوع"),()=>{if(enrollmentStep==4)ShowActivation(2,true);else if(license.Active)HideActivation();else ShowActivation(0,false);return Task.FromResult(0);},false);DockPanel.SetDock(back,Dock.Left);top.Children.Add(back);}
 // activationMessage is recreated on every render and placed after the step content. Steps 1 and
 // 2, and any other unknown step, fall through to SubscriptionCenter.
 top.Children.Add(new Image{Source=LoadBrandImage("BrandWordmark.png"),Width=112,Height=42,HorizontalAlignment=HorizontalAlignment.Center,FlowDirection=FlowDirection.LeftToRight});panel.Children.Add(top);activationMessage=Text("",13,"#FFB38A");if(enrollmentStep==0)RenderEnrollment(panel);else if(enrollmentStep==3)RenderCode(panel);else if(enrollmentStep==4)RenderReferralCenter(panel);else SubscriptionCenter(panel);activationMessage.Margin=new Thickness(0,8,0,0);panel.Children.Add(activationMessage);}

}}
