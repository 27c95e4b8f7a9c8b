/*
 * Opens library sections and entries in the player window. Saved lists show at once, while other
 * sections get a category browser that the subscription client fills, and series or catch-up
 * channels open a child screen of episodes or programs. BuildBrowser draws each screen once while
 * loading and again when its data arrives. Artwork and movie durations are filled into existing
 * controls in the background and dropped once their cancellation token fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrariRel {
    public sealed partial class PlayerApp {
        async Task OpenAsync(string value) {
            // Home and downloads return before Prepare and priorSection, so they are never stored
            // as the prior section.
            if (value=="home"){await ShowHome();return;} if(value=="downloads"){await ShowDownloads();return;} await Prepare(value);
            priorSection=value;
            var screen=new LibraryScreen{Kind=value,Title=LibraryTitle(value),ListView=value!="recent"};
            // These three lists come from saved state with no network call, and only "recent" uses
            // the non-list layout.
            if(value=="favorites"||value=="recent"||value=="continue"){screen.Subtitle=value=="favorites"?UiText.Get("Everything you love, in one place."):UiText.Get("Pick up where you left off.");screen.Items=value=="favorites"?saved.Favorites.ToList():value=="continue"?ContinueWatching():saved.History.Select(x=>x.Entry).ToList();BuildBrowser(screen);return;}
            screen.Categories=new List<Category>();screen.Subtitle=UiText.Get("Choose a category to explore.");screen.Loading=client!=null;BuildBrowser(screen);if(client==null){status.Text=UiText.Get("Connect your subscription to browse categories, or open a local video.");return;}
            // The token is read before awaiting, so a newer request can cancel this load, and
            // catch-up reuses the live categories.
            var token=request.Token;var categoryTask=client.CategoriesAsync(value=="catchup"?"live":value,token);
            var titleTask=screen.SearchAllTitles?client.EntriesAsync(value=="catchup"?"live":value,"",token):Task.FromResult(new List<Entry>());await Task.WhenAll(categoryTask,titleTask);
            // If the user moved to another screen meanwhile, the results are discarded, and the
            // category with an empty Id is placed first as the catch-all.
            token.ThrowIfCancellationRequested();if(!ReferenceEquals(currentLibrary,screen))return;screen.Categories.Add(new Category{Id="",Name=L(value=="live"||value=="catchup"?"All channels":value=="movie"?"All movies":"All series")});
            screen.Categories.AddRange(categoryTask.Result);screen.Items=titleTask.Result;screen.Loading=false;ApplyLibraryFilter();
        }
        async Task RefreshOpenLibraryAsync(LibraryScreen screen){await Prepare(screen.Kind);if(screen.Kind=="favorites")screen.Items=saved.Favorites.ToList();if(screen.Kind=="recent")screen.Items=saved.History.Select(x=>x.Entry).ToList();if(screen.Kind=="continue")screen.Items=ContinueWatching();BuildBrowser(screen);}
        /// <summary>
        /// Movies open their information page and other non-series entries play directly, except
        /// live channels inside the catch-up library, which list their programs. Parent keeps the
        /// previous screen. The first season shown is the lowest season number, and items without
        /// artwork borrow the parent entry's artwork.
        /// </summary>
        async Task OpenEntryAsync(Entry entry){var library=currentLibrary;if(entry.Kind!="series"&&!(library?.Kind=="catchup"&&entry.Kind=="live")){if(entry.Kind=="movie")await ShowWorkInformation(entry);else await ShowPlayer(entry);return;}if(client==null)throw new PlayerException(UiText.Get("Connect your subscription to open this title."));var seriesMode=entry.Kind=="series";var mode=seriesMode?"episodes":"programs";await Prepare(mode);var screen=new LibraryScreen{Kind=mode,Title=entry.Name,Subtitle=seriesMode?UiText.Get("Seasons and episodes"):UiText.Get("Available catch-up programs"),Parent=library,Loading=true,SourceEntry=entry,ListView=true};BuildBrowser(screen);if(seriesMode){var details=await client.SeriesDetailsAsync(entry.Id,request.Token);screen.Items=details.Episodes;screen.Seasons=details.Seasons;entry.Information=details.Information;entry.InformationLoaded=true;if(screen.Items.Count>0)screen.SelectedSeason=screen.Items.Min(x=>x.SeasonNumber);}else screen.Items=await client.ArchiveAsync(entry,request.Token);foreach(var item in screen.Items)if(string.IsNullOrEmpty(item.Artwork))item.Artwork=entry.Artwork;screen.Loading=false;BuildBrowser(screen);}
        /// <summary>
        /// The image is added only if artwork arrives before cancellation, and live logos use
        /// Uniform so they are not cropped.
        /// </summary>
        async void ShowArtwork(Grid host,FrameworkElement placeholder,Entry entry,CancellationToken token){var artwork=await ArtworkCache.GetAsync(entry.Artwork,token);if(artwork==null||token.IsCancellationRequested)return;placeholder.Visibility=Visibility.Collapsed;var picture=new Image{FlowDirection=FlowDirection.LeftToRight,Source=artwork,Stretch=entry.Kind=="live"?Stretch.Uniform:Stretch.UniformToFill,IsHitTestVisible=false};host.Children.Add(picture);}
        async void LoadMovieDuration(TextBlock label,Entry entry,CancellationToken token){
			var source=client;if(source==null)return;bool held=false;
            // The durationRequests semaphore limits concurrent lookups. Because WaitAsync can
            // throw when cancelled, held makes sure finally releases only a slot that was actually
            // taken.
            try{await durationRequests.WaitAsync(token);held=true;if(token.IsCancellationRequested)return;
                await source.LoadMovieInformation(entry,token);if(token.IsCancellationRequested)return;
                string duration=DurationLabel(entry);label.Text=duration;
				// An empty duration hides the label entirely.
				label.Visibility=duration.Length>0?Visibility.Visible:Visibility.Collapsed;
				AutomationProperties.SetName(label,A("Duration ","المدة ")+duration);
            }catch(OperationCanceledException){}catch(PlayerException){}catch(ObjectDisposedException){}catch(HttpRequestException){}
            finally{if(held)durationRequests.Release();}
        }
    }
}
