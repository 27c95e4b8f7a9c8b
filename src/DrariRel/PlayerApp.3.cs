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
// changingLanguage keeps the handler from running again when the picker is set while a language
// switch is already under way. SelectedIndex -1 (cleared) is ignored.
picker.SelectionChanged+=(_,__)=>{if(!changingLanguage&&picker.SelectedIndex>=0)Run(()=>ChangeLanguage(picker.SelectedIndex==1?"ar":"en"));};
stack.Children.Add(picker);
}
void UpdateServerHint(){C<TextBlock>("ServerHint").Text=L(C<TextBox>("Server").Text.Trim().StartsWith("http://",StringComparison.OrdinalIgnoreCase)?"HTTP sends credentials unencrypted. Use HTTPS if your provider supports it.":"Include http:// or https:// and the port, if provided.");}
void UpdateAccountLabels(){C<TextBlock>("AccountName").Text=account==null?L("Local library"):account.Name;C<TextBlock>("AccountExpiry").Text=account==null?L("No subscription connected"):L("Expires ")+DisplayExpiration(account.Expiration);}
/// <summary>
/// Only Arabic re-formats a parsed "dd MMM yyyy" expiry with ar-AE month names. Any other value,
/// including one that fails to parse, goes through L unchanged.
/// </summary>
static string DisplayExpiration(string value){DateTime parsed;return UiText.IsArabic&&DateTime.TryParseExact(value,"dd MMM yyyy",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None,out parsed)?parsed.ToString("d MMMM yyyy",System.Globalization.CultureInfo.GetCultureInfo("ar-AE")):L(value);}
/// <summary>
/// int.MaxValue and 0 both mean the episode has no usable number. Such entries fall back to Detail,
/// or to the upper-cased Kind ("VIDEO" when Kind is null).
/// </summary>
static string EntryDetail(Entry entry){return entry.Kind=="episode"&&entry.EpisodeNumber>0&&entry.EpisodeNumber!=int.MaxValue?UiText.Format("Season {0} · Episode {1}",entry.SeasonNumber,entry.EpisodeNumber):L(string.IsNullOrEmpty(entry.Detail)?(entry.Kind??"VIDEO").ToUpperInvariant():entry.Detail);}
bool EpisodeOfferVisible{get{return episodeOffer!=null&&episodeOffer.Visibility==Visibility.Visible;}}
void AddEpisodeNavigation(Panel buttons,Entry entry){
previousEpisodeButton=nextEpisodeButton=null;
if(entry.Kind!="episode")return;
var previous=IconButton("previousEpisode",L("Previous episode"),()=>PlayAdjacentEpisode(-1),false);
var next=IconButton("nextEpisode",L("Next episode"),()=>PlayAdjacentEpisode(1),false);
previousEpisodeButton=previous;nextEpisodeButton=next;
RefreshEpisodeNavigation(entry);buttons.Children.Add(previous);buttons.Children.Add(next);
}
void RefreshEpisodeNavigation(Entry entry){
if(previousEpisodeButton==null||nextEpisodeButton==null)return;
previousEpisodeButton.IsEnabled=episodeSequence!=null&&episodeSequence.Adjacent(entry,-1)!=null;
nextEpisodeButton.IsEnabled=episodeSequence!=null&&episodeSequence.Adjacent(entry,1)!=null;
}
Task PlayAdjacentEpisode(int direction){var target=mainSlot==null||episodeSequence==null?null:episodeSequence.Adjacent(mainSlot.Entry,direction);return target==null?Task.FromResult(0):PlayEpisode(target);}
Task PlayEpisode(Entry entry){
if(entry==null||entry.Kind!="episode")return Task.FromResult(0);
ResetEpisodeOffer();
return PlaySlot(mainSlot,entry);
}
void ResetEpisodeOffer(){episodeFinishedOffered=false;if(episodeOffer!=null)episodeOffer.Visibility=Visibility.Collapsed;}
/// <summary>
/// episodeFinishedOffered lets the offer appear once per playback. ResetEpisodeOffer clears it when
/// a new episode starts.
/// </summary>
void OfferNextEpisode(){if(episodeFinishedOffered||episodeOffer==null||mainSlot==null||mainSlot.Entry==null||mainSlot.Entry.Kind!="episode")return;
episodeFinishedOffered=true;
var next=episodeSequence==null?null:episodeSequence.Adjacent(mainSlot.Entry,1);
var panel=new StackPanel{FlowDirection=Window.FlowDirection};
var heading=Text(L("Episode finished"),18,"#EEF2F8");heading.FontWeight=FontWeights.SemiBold;panel.Children.Add(heading);
var detail=Text(next!=null?L("Up next")+": "+next.Name:episodeSequence!=null?L("This is the last available episode."):L("Episode navigation is unavailable. You can still play this episode."),13,"#A0ADBF");detail.Margin=new Thickness(0,6,0,10);panel.Children.Add(detail);
if(next!=null){var notice=Text(L("The next episode will only start when you press Play."),12,"#A0ADBF");notice.Margin=new Thickness(0,0,0,10);panel.Children.Add(notice);}
var actions=Row();
// Without a next episode, the primary action replays the current entry instead, so the panel
// always has a play choice.
if(next!=null)actions.Children.Add(Button(L("Play next episode"),()=>PlayEpisode(next),true));
else actions.Children.Add(Button(L("Replay episode"),()=>PlaySlot(mainSlot,mainSlot.Entry),true));
actions.Children.Add(Button(L("Not now"),()=>{episodeOffer.Visibility=Visibility.Collapsed;return Task.FromResult(0);},false));
panel.Children.Add(actions);
episodeOffer.Child=panel;episodeOffer.Visibility=Visibility.Visible;
if(fullscreen)RevealImmersiveControls();
}
/// <summary>
/// Durations of an hour or more print whole hours without padding, e.g. 3725 s gives "1:02:05".
/// Shorter ones give "mm:ss", e.g. 125 s gives "02:05". Live items and zero or negative lengths
/// give an empty label.
/// </summary>
static string DurationLabel(Entry e){return e.DurationSeconds<=0||e.Kind=="live"?"":TimeSpan.FromSeconds(e.DurationSeconds).TotalHours>=1?((int)TimeSpan.FromSeconds(e.DurationSeconds).TotalHours)+TimeSpan.FromSeconds(e.DurationSeconds).ToString("\\:mm\\:ss"):TimeSpan.FromSeconds(e.DurationSeconds).ToString("mm\\:ss");}
static string SeasonLabel(int number,string supplied){
// A supplied group name is kept unless it is only a generic "Season 3" or "Part-2" style label.
// Generic ones are replaced by a localized label built from the number.
if(!string.IsNullOrWhiteSpace(supplied)&&!System.Text.RegularExpressions.Regex.IsMatch(supplied,"^(Season|Part)\\s*[-:]?\\s*\\d+$",System.Text.RegularExpressions.RegexOptions.IgnoreCase))return supplied;
return number==0?A("Specials","حلقات خاصة"):A("Season / Part ","الموسم / الجزء ")+number;
}
static string A(string en,string ar){return UiText.IsArabic?ar:en;}
void InitializeActivation(string[] args){license=new EdgeLicense(dataDirectory);enrollmentDraft=license.Draft??new EnrollmentDraft{ContactKind="whatsapp",Plan="year"};Uri link;string deepLink=ValueArg(args,"--url");if(deepLink!=null&&Uri.TryCreate(deepLink,UriKind.Absolute,out link)&&link.Scheme=="edgeplayer"&&link.Host=="subscribe"){launchSubscription=true;foreach(string parameter in link.Query.TrimStart('?').Split('&')){string[] pair=parameter.Split(new[]{'='},2);if(pair.Length!=2)continue;string value=Uri.UnescapeDataString(pair[1]);if(pair[0]=="plan"&&(value=="year"||value=="two_years"||value=="lifetime"))enrollmentDraft.Plan=value;if(pair[0]=="ref"&&Regex.IsMatch(value,"^[A-Za-z0-9_-]{1,20}$"))enrollmentDraft.Referral=value;}}}
void HideActivation(){if(activationGate!=null)activationGate.Visibility=Visibility.Collapsed;C<Grid>("Login").IsEnabled=true;C<Grid>("Shell").IsEnabled=true;}
void EnterIptvSetup(string message){HideActivation();C<Grid>("Shell").Visibility=Visibility.Collapsed;C<Grid>("Login").Visibility=Visibility.Visible;C<TextBlock>("LoginStatus").Text=message;C<TextBlock>("LoginStatus").Foreground=Brush("#72C9B4");}
string PlanText(string plan){return plan=="lifetime"?A("Lifetime · $20","مدى العمر · 20 دولار"):plan=="two_years"?A("Two years · $10","سنتان · 10 دولارات"):A("One year · $6","سنة · 6 دولارات");}
Button WizardButton(string label,Func<Task> action,bool primary=false){var button=Button(label,()=>Run(action),primary);button.Margin=new Thickness(0,6,0,0);return button;}
TextBox FormField(StackPanel stack,string label,string value,int max=180){var text=Text(label,12,"#A0ADBF");text.Margin=new Thickness(0,5,0,5);stack.Children.Add(text);var box=new TextBox{Text=value??"",MaxLength=max,FontSize=13,MinHeight=38,VerticalContentAlignment=VerticalAlignment.Center};AutomationProperties.SetName(box,label);stack.Children.Add(box);return box;}
void Note(StackPanel panel,string value){var text=Text(value,13,"#A0ADBF");text.Margin=new Thickness(0,6,0,8);panel.Children.Add(text);}
Grid FormRow(params FrameworkElement[] children){var grid=new Grid{Margin=new Thickness(0,2,0,5)};for(int i=0;i<children.Length;i++){grid.ColumnDefinitions.Add(new ColumnDefinition());children[i].Margin=new Thickness(i==0?0:6,0,i==children.Length-1?0:6,0);Grid.SetColumn(children[i],i);grid.Children.Add(children[i]);}return grid;}
/// <summary>
/// The form is read only on step 0, the enrollment form. On other steps these fields may hold stale
/// controls.
/// </summary>
void CaptureEnrollment(){if(enrollmentStep!=0)return;if(enrollmentName!=null)enrollmentDraft.Name=enrollmentName.Text;if(enrollmentContact!=null)enrollmentDraft.Contact=enrollmentContact.Text;if(enrollmentMethod!=null)enrollmentDraft.ContactKind=enrollmentMethod.SelectedIndex==1?"email":"whatsapp";if(enrollmentCountry!=null&&enrollmentCountry.SelectedItem is CountryChoice)enrollmentDraft.Country=((CountryChoice)enrollmentCountry.SelectedItem).code;if(enrollmentReferral!=null)enrollmentDraft.Referral=enrollmentReferral.Text;if(enrollmentConsent!=null)enrollmentDraft.Consent=enrollmentConsent.IsChecked==true;license.SaveDraft(enrollmentDraft);}
/// <summary>
/// The return target is recorded only when the gate first opens, so re-rendering steps keeps the
/// original value. With no explicit step, a deep link goes to the form and an earlier request goes
/// to status step 2.
/// </summary>
void ShowActivation(int step=-1,bool fromSettings=false){if((activationGate==null||activationGate.Visibility!=Visibility.Visible)){activationReturnToSettings=fromSettings||C<Grid>("Shell").Visibility==Visibility.Visible;}if(fullscreen)ExitImmersive();enrollmentStep=step>=0?step:launchSubscription?0:license.HasSubmittedRequest?2:0;launchSubscription=false;if(activationGate==null){activationGate=new Grid{Background=Brush("#0D1118")}; KeyboardNavigation.SetTabNavigation(activationGate,KeyboardNavigationMode.Cycle);((Grid)Window.Content).Children.Add(activationGate);}C<Grid>("Login").IsEnabled=false;C<Grid>("Shell").IsEnabled=false;activationGate.Children.Clear();activationGate.Visibility=Visibility.Visible;var scroller=new ScrollViewer{VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled};var panel=new StackPanel{MaxWidth=900,Margin=new Thickness(24,20,24,24),HorizontalAlignment=HorizontalAlignment.Stretch};scroller.HorizontalContentAlignment=HorizontalAlignment.Stretch;scroller.Content=panel;activationGate.Children.Add(scroller);var top=new DockPanel();
// The language toggle rebuilds the gate at the same step so the current wizard position survives
// the switch.
var language=WizardButton(UiText.IsArabic?"English":"العربية",ChangeLanguageFromActivation,false);language.Margin=new Thickness(0);DockPanel.SetDock(language,Dock.Right);top.Children.Add(language);if(enrollmentStep>0||license.Active){var back=IconButton("back",A("Back","رجوع"),()=>{if(enrollmentStep==4)ShowActivation(2,true);else if(license.Active)HideActivation();else ShowActivation(0,false);return Task.FromResult(0);},false);DockPanel.SetDock(back,Dock.Left);top.Children.Add(back);}
 top.Children.Add(new Image{Source=LoadBrandImage("BrandWordmark.png"),Width=112,Height=42,HorizontalAlignment=HorizontalAlignment.Center,FlowDirection=FlowDirection.LeftToRight});panel.Children.Add(top);activationMessage=Text("",13,"#FFB38A");if(enrollmentStep==0)RenderEnrollment(panel);else if(enrollmentStep==3)RenderCode(panel);else if(enrollmentStep==4)RenderReferralCenter(panel);else SubscriptionCenter(panel);activationMessage.Margin=new Thickness(0,8,0,0);panel.Children.Add(activationMessage);}

}}
