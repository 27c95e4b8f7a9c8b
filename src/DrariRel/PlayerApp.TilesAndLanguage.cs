/*
 * Builds the WPF tiles and rows that show library categories and entries, groups favorites into
 * collapsible paged sections, and switches the interface language. Category tiles and rows send
 * clicks to OpenCategory. An entry tile lays a main button that opens the entry under small
 * overlay buttons for favorite, info and download, then starts artwork and duration loading with
 * the caller's cancellation token. BuildFavoriteGroups reads and writes per-screen state
 * (ClosedGroups, GroupPages) and calls ApplyLibraryFilter after each user change.
 * InitializeLanguage loads the saved language and wires the picker; ChangeLanguage saves a new
 * choice and then calls ApplyLanguage, whose changingLanguage flag stops the picker handler from
 * firing again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        /// <summary>
        /// In list display mode the row layout from CategoryRow is returned instead. Otherwise the
        /// result is a fixed 150-pixel-high button holding an icon above the category name.
        /// </summary>
        private FrameworkElement CategoryTile(Category category, LibraryScreen screen)
        {
            if (screen.DisplayList) return CategoryRow(category, screen);
            var tile = Button("", () => OpenCategory(category, screen), false);
            tile.Margin = new Thickness(0, 0, 14, 14);
            tile.Padding = new Thickness(22, 18, 22, 18);
            tile.Height = 150;
            tile.HorizontalAlignment = HorizontalAlignment.Stretch;
            tile.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            tile.ToolTip = category.Name;
            AutomationProperties.SetName(tile, category.Name);

            var content = new StackPanel();
            // A category with a null or empty Id gets the "grid" icon whatever its name; any other
            // category gets an icon picked by keywords in its name.
            var icon = Icons.Make(string.IsNullOrEmpty(category.Id) ? "grid" : CategoryIcon(category.Name, screen.Kind));
            icon.Width = icon.Height = 29; icon.HorizontalAlignment = HorizontalAlignment.Left;
            content.Children.Add(icon);
            var title = Text(category.Name, 15, "#EEF2F8"); title.FontWeight = FontWeights.SemiBold;
            // The title is capped at 43 pixels high and trimmed with an ellipsis, so a long name
            // cannot push the tile past its fixed height.
            title.Margin = new Thickness(0, 15, 0, 0); title.MaxHeight = 43; title.TextTrimming = TextTrimming.CharacterEllipsis;
            content.Children.Add(title);
            tile.Content = content;
            return tile;
        }

        /// <summary>
        /// Returns a Grid whose single cell holds the main button with the overlay buttons stacked
        /// on top of it. Each overlay is 36 wide with right margins of 8, 50 and 92, so it sits
        /// 8–44, 50–86 or 92–128 pixels from the right edge, leaving 6-pixel gaps.
        /// </summary>
        private FrameworkElement EntryTile(Entry entry, bool asList, CancellationToken token)
        {
            // Bottom spacing is 10 between list rows and 18 between grid tiles.
            var panel = new Grid { Margin = new Thickness(0, 0, 14, asList ? 10 : 18) };
            var button = Button("", () => OpenEntry(entry), false);
            button.Margin = new Thickness(0); button.Padding = new Thickness(0);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.VerticalAlignment = VerticalAlignment.Stretch;
            button.Background = Brush("#18222E");
            // A null progress means nothing is saved for this entry. In that case the tooltip is
            // just the name; otherwise it becomes "Name · Watched" or "Name · In progress",
            // localized.
            var progress = saved.Progress(entry);
            string progressText = progress == null ? "" : L(progress.Completed ? "Watched" : "In progress");
            button.ToolTip = entry.Name + (progress == null ? "" : " · " + progressText);
            // The accessible name copies the tooltip, so screen readers also hear the progress
            // state.
            AutomationProperties.SetName(button, (string)button.ToolTip);
            var content = new Grid();
            if (asList)
            {
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                content.ColumnDefinitions.Add(new ColumnDefinition());
            }
            else
            {
                // These heights only cover the first layout pass: 135 for live and 230 otherwise.
                // The SizeChanged handler below replaces the first row's height once the width is
                // known.
                content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(entry.Kind == "live" ? 135 : 230) });
                // Keep extra height only when metadata is known or still being loaded.
                content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(entry.Kind == "movie" || entry.Kind == "episode" || entry.DurationSeconds > 0 ? 98 : 78) });
            }

            var artwork = new Grid { Background = Brush("#223341"), ClipToBounds = true };
            // The clip is rebuilt on every resize because a RectangleGeometry has a fixed size.
            // This keeps 8-pixel rounded corners at any size.
            artwork.SizeChanged += delegate { artwork.Clip = new RectangleGeometry(new Rect(0, 0, artwork.ActualWidth, artwork.ActualHeight), 8, 8); };
            if (!asList)
                content.SizeChanged += delegate
                {
                    // Live channels use a 16:9 frame (0.5625) and everything else uses a 2:3
                    // poster (1.5). For example, a width of 200 gives 112.5 for live and 300 for a
                    // poster. The height is reassigned only when it differs by more than one
                    // pixel, so sub-pixel width changes do not cause a resize.
                    double h = content.ActualWidth * (entry.Kind == "live" ? 0.5625 : 1.5);
                    if (h > 0 && Math.Abs(content.RowDefinitions[0].Height.Value - h) > 1)
                        content.RowDefinitions[0].Height = new GridLength(h);
                };
            // In list mode the artwork has a fixed height of 82 inside the 80-wide first column.
            if (asList) artwork.Height = 82;
            var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            // Live maps to "tv", series and episode map to "series", and every other kind falls
            // back to "film".
            var kindIcon = Icons.Make(entry.Kind == "live" ? "tv" : entry.Kind == "series" || entry.Kind == "episode" ? "series" : "film");
            kindIcon.Width = kindIcon.Height = asList ? 25 : 38;
            stack.Children.Add(kindIcon);
            if (!asList)
            {
                // The placeholder caption appears only on grid tiles. The stack holding it is
                // passed to ShowArtwork at the end.
                var noArtwork = Text(UiText.Get("No artwork"), 11, "#A0ADBF");
                noArtwork.HorizontalAlignment = HorizontalAlignment.Center; noArtwork.Margin = new Thickness(0, 12, 0, 0);
                stack.Children.Add(noArtwork);
            }
            artwork.Children.Add(stack);
            content.Children.Add(artwork);

            if (progress != null)
            {
                // Fill from the physical left, regardless of text direction.
                var track = new Grid { Height = 3, VerticalAlignment = VerticalAlignment.Bottom, Background = Brush("#60342127"), IsHitTestVisible = false, FlowDirection = FlowDirection.LeftToRight };
                var fill = new Border { Background = Brush("#EF6461"), HorizontalAlignment = HorizontalAlignment.Left };
                // The fraction has a floor of 4%, so an item that has only just started still
                // shows a visible sliver. For example, a Fraction of 0.01 on a 200-pixel track
                // draws 8 pixels. The width is recomputed whenever the track resizes.
                double fraction = Math.Max(.04, progress.Fraction);
                track.SizeChanged += delegate { fill.Width = track.ActualWidth * fraction; };
                // A z-index of 2 keeps the progress bar drawn above the placeholder stack that
                // shares the artwork grid.
                track.Children.Add(fill); Panel.SetZIndex(track, 2); artwork.Children.Add(track);
            }

            // The right margin of 145 in list mode keeps the text clear of the overlay buttons,
            // whose far edge is 128 pixels from the right.
            var text = new StackPanel { Margin = asList ? new Thickness(17, 0, 145, 0) : new Thickness(13, 10, 10, 8), VerticalAlignment = VerticalAlignment.Center };
            var title = Text(entry.Name, 14, "#EEF2F8");
            // The title's direction comes from the first strong letter of the name, not from the
            // UI language.
            title.FlowDirection = ContentDirection(entry.Name);
            // When the UI's right-to-left state matches the title's, Left is used, which is the
            // start edge in either flow. For example, an Arabic title under an English UI gets
            // Right, which in its RTL flow means the physical left, so it lines up with the
            // English layout.
            title.TextAlignment = UiText.IsArabic == (title.FlowDirection == FlowDirection.RightToLeft) ? TextAlignment.Left : TextAlignment.Right;
            title.FontWeight = FontWeights.SemiBold; title.TextTrimming = TextTrimming.CharacterEllipsis; title.MaxHeight = 38;
            if (asList) title.TextWrapping = TextWrapping.NoWrap;
            text.Children.Add(title);
            // With progress, the detail line reads "✓ Watched · detail" or "In progress · detail"
            // in the accent colour. Without progress, it is just EntryDetail in grey.
            var detail = Text(progress == null ? EntryDetail(entry) : (progress.Completed ? "✓ " : "") + progressText + " · " + EntryDetail(entry), 10, progress == null ? "#A0ADBF" : "#F18B86");
            detail.Margin = new Thickness(0, 5, 0, 0);
            detail.TextWrapping = TextWrapping.NoWrap; detail.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Children.Add(detail);
            string durationLabel = DurationLabel(entry);
            var durationText = Text(durationLabel, 12, "#BFCAD9");
            // The duration is forced left-to-right so its digits and separators keep their order.
            // Under an Arabic UI it is aligned Right, which is the window's start edge.
            durationText.FlowDirection = FlowDirection.LeftToRight;
            durationText.TextAlignment = UiText.IsArabic ? TextAlignment.Right : TextAlignment.Left;
            durationText.Margin = new Thickness(0, 4, 0, 0);
            // An empty label is collapsed, so it leaves no blank line under the detail.
            durationText.Visibility = durationLabel.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            text.Children.Add(durationText);
            AutomationProperties.SetName(durationText, A("Duration ", "المدة ") + durationLabel);
            // Only movies without a known duration fetch it lazily. The label stays collapsed
            // until LoadMovieDuration fills it in.
            if (entry.Kind == "movie" && durationLabel.Length == 0) LoadMovieDuration(durationText, entry, token);
            if (asList) Grid.SetColumn(text, 1); else Grid.SetRow(text, 1);
            content.Children.Add(text);
            button.Content = content;
            panel.Children.Add(button);
            // The button is declared before the lambda is built so that the click handler can
            // refer back to it and swap its own icon.
            Button save = null;
            save = IconButton(saved.Favorite(entry) ? "saved" : "heart", UiText.Get("Favorite: ") + entry.Name, () =>
            {
                // The favorite flag is toggled and saved straight away. The icon and accessible
                // label are then read back from the saved state, so they always match what was
                // stored.
                saved.ToggleFavorite(entry); SaveState();
                Icons.Set(save, saved.Favorite(entry) ? "saved" : "heart", (saved.Favorite(entry) ? UiText.Get("Remove favorite: ") : UiText.Get("Favorite: ")) + entry.Name);
                // On the favorites screen, the item list is reloaded from saved.Favorites and
                // filtered again, so an item that was just removed drops out of view.
                if (currentLibrary != null && currentLibrary.Kind == "favorites") { currentLibrary.Items = saved.Favorites.ToList(); ApplyLibraryFilter(); }
                // The handler does its work synchronously and returns an already-completed task to
                // fit the async callback signature.
                return Task.FromResult(0);
            }, false);
            save.Width = save.Height = 36; save.Padding = new Thickness(6); save.Margin = new Thickness(0, 8, 8, 0);
            save.HorizontalAlignment = HorizontalAlignment.Right; save.VerticalAlignment = asList ? VerticalAlignment.Center : VerticalAlignment.Top;
            save.Background = Brush("#DF101A22");
            panel.Children.Add(save);
            // Info and download buttons are added only for movies and episodes; live channels and
            // series tiles get just the favorite button.
            if (entry.Kind == "movie" || entry.Kind == "episode")
            {
                var info = IconButton("info", A("About: ", "عن العمل: ") + entry.Name, () => ShowWorkInformation(entry), false);
                info.Width = info.Height = 36; info.Padding = new Thickness(6);
                info.Margin = new Thickness(0, 8, 50, 0);
                info.HorizontalAlignment = HorizontalAlignment.Right;
                info.VerticalAlignment = asList ? VerticalAlignment.Center : VerticalAlignment.Top;
                info.Background = Brush("#DF101A22");
                panel.Children.Add(info);
            }
            if (entry.Kind == "movie" || entry.Kind == "episode")
            {
                var download = IconButton("download", A("Download: ", "تحميل: ") + entry.Name, () => StartDownload(entry), false);
                download.Width = download.Height = 36; download.Padding = new Thickness(6);
                download.Margin = new Thickness(0, 8, 92, 0);
                download.HorizontalAlignment = HorizontalAlignment.Right;
                download.VerticalAlignment = asList ? VerticalAlignment.Center : VerticalAlignment.Top;
                download.Background = Brush("#DF101A22");
                BindDownloadButton(download, entry, true);
                panel.Children.Add(download);
            }
            ShowArtwork(artwork, stack, entry, token);
            return panel;
        }

        /// <summary>
        /// Matches keywords against the lower-cased name, and the first match wins, so the order of
        /// checks matters. For example, "Sports News" gives "sport" because sport is tested before
        /// news. "News" never reaches the later "new" check, because the news test comes first.
        /// Comedy shares the kids icon, and horror shares moon with religious names. A name
        /// starting with "all " gives "grid". When nothing matches, the screen kind decides: movie
        /// gives film, series gives series, and anything else gives tv.
        /// </summary>
        private static string CategoryIcon(string name, string kind)
        {
            string value = (name ?? "").ToLowerInvariant();
            if (value.StartsWith("all ")) return "grid";
            if (ContainsAny(value, "sport", "bein", "fifa", "رياض", "كرة")) return "sport";
            if (ContainsAny(value, "news", "أخبار", "اخبار")) return "news";
            if (ContainsAny(value, "kids", "cartoon", "animation", "أطفال", "اطفال")) return "kids";
            if (ContainsAny(value, "music", "موسي", "اغاني", "أغاني")) return "music";
            if (ContainsAny(value, "horror", "رعب")) return "moon";
            if (ContainsAny(value, "action", "اكشن", "أكشن")) return "bolt";
            if (ContainsAny(value, "document", "discovery", "culture", "وثائق", "تعليم", "educat")) return "compass";
            if (ContainsAny(value, "comedy", "كوميد")) return "kids";
            if (ContainsAny(value, "new", "recent", "حديث", "جديد")) return "clock";
            if (ContainsAny(value, "ramadan", "islam", "quran", "رمضان", "قرآن", "ديني")) return "moon";
            if (ContainsAny(value, "arabic", "english", "turk", "asian", "world", "egypt", "عربي", "مصر", "هندي")) return "globe";
            return kind == "movie" ? "film" : kind == "series" ? "series" : "tv";
        }

        /// <summary>
        /// string.Contains is an ordinal, case-sensitive match. This works here because the value
        /// has already been lower-cased and the keywords are lower-case.
        /// </summary>
        private static bool ContainsAny(string value, params string[] words) { return words.Any(value.Contains); }

        /// <summary>
        /// Scans characters until the first one that decides the direction. A character in
        /// U+0590–U+08FF (the Hebrew through Arabic Extended blocks) gives right-to-left, and any
        /// other letter gives left-to-right. Digits, spaces and punctuation are skipped, so a name
        /// that starts with a number and then an Arabic word is RTL. Null text, or text with no
        /// letters, gives left-to-right.
        /// </summary>
        private static FlowDirection ContentDirection(string text)
        {
            foreach (char c in text ?? "")
            {
                if (c >= 0x0590 && c <= 0x08FF) return FlowDirection.RightToLeft;
                if (char.IsLetter(c)) return FlowDirection.LeftToRight;
            }
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Builds the list form of a category: a 42-pixel icon column, a flexible title column and
        /// a 28-pixel chevron column inside a full-width button. Its icon choice and title
        /// alignment follow the same rules as the tiles.
        /// </summary>
        private FrameworkElement CategoryRow(Category category, LibraryScreen screen)
        {
            var row = Button("", () => OpenCategory(category, screen), false);
            row.Margin = new Thickness(0, 0, 14, 9);
            row.Padding = new Thickness(16, 13, 16, 13);
            row.MinHeight = 62;
            row.HorizontalAlignment = HorizontalAlignment.Stretch;
            row.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            AutomationProperties.SetName(row, category.Name); row.ToolTip = category.Name;
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            var icon = Icons.Make(string.IsNullOrEmpty(category.Id) ? "grid" : CategoryIcon(category.Name, screen.Kind));
            grid.Children.Add(icon);
            var title = Text(category.Name, 15, "#EEF2F8");
            title.FlowDirection = ContentDirection(category.Name);
            title.TextAlignment = UiText.IsArabic == (title.FlowDirection == FlowDirection.RightToLeft)
                ? TextAlignment.Left : TextAlignment.Right;
            title.TextWrapping = TextWrapping.NoWrap; title.TextTrimming = TextTrimming.CharacterEllipsis;
            title.Margin = new Thickness(8, 0, 8, 0);
            Grid.SetColumn(title, 1); grid.Children.Add(title);
            var chevron = Icons.Make("next");
            chevron.Width = chevron.Height = 17; Grid.SetColumn(chevron, 2); grid.Children.Add(chevron);
            row.Content = grid;
            return row;
        }

        /// <summary>
        /// Every entry lands in exactly one favorites group. Episodes go with series, and any kind
        /// other than live, series or episode counts as a movie.
        /// </summary>
        private static string FavoriteKind(Entry entry)
        {
            return entry.Kind == "live" ? "live" : entry.Kind == "series" || entry.Kind == "episode" ? "series" : "movie";
        }

        /// <summary>
        /// Replaces the whole library scroll content with one Expander per group, in the fixed
        /// order channels, series, movies. Tiles are built only for expanded groups, and only for
        /// the current page of each one.
        /// </summary>
        private void BuildFavoriteGroups(LibraryScreen screen, List<Entry> items, CancellationToken token)
        {
            var host = new StackPanel();
            libraryScroll.Content = host;
            foreach (string group in new[] { "live", "series", "movie" })
            {
                var groupItems = items.Where(e => FavoriteKind(e) == group).ToList();
                // The header is the localized group name followed by the item count, for example
                // "Movies  (7)".
                string title = A(group == "live" ? "Channels" : group == "series" ? "Series" : "Movies",
                                   group == "live" ? "القنوات" : group == "series" ? "المسلسلات" : "الأفلام")
                               + "  (" + groupItems.Count + ")";
                var groupHost = new StackPanel();
                var expander = new Expander
                {
                    Header = Text(title, 17, "#EEF2F8"),
                    Content = groupHost,
                    IsExpanded = !screen.ClosedGroups.Contains(group),
                    Foreground = Brush("#EEF2F8"), Margin = new Thickness(0, 0, 14, 16),
                    Padding = new Thickness(8), Background = Brush("#141E2A")
                };
                AutomationProperties.SetName(expander, title);
                host.Children.Add(expander);
                // Changes made while buildingLibrary is set are ignored, so only the user's
                // toggles update ClosedGroups and call ApplyLibraryFilter.
                expander.Expanded += delegate { if (buildingLibrary) return; screen.ClosedGroups.Remove(group); ApplyLibraryFilter(); };
                expander.Collapsed += delegate { if (buildingLibrary) return; screen.ClosedGroups.Add(group); ApplyLibraryFilter(); };
                if (expander.IsExpanded)
                {
                    var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 1, Margin = new Thickness(8, 14, 0, 0) };
                    favoriteGrids.Add(grid);
                    groupHost.Children.Add(grid);
                    // If no page has been saved for this group yet, TryGetValue leaves current at
                    // 0.
                    screen.GroupPages.TryGetValue(group, out int current);
                    // This is ceiling division with a minimum of one page. For example, with a
                    // PageSize of 20, 45 items give (45 + 19) / 20 = 3 pages, and 0 items still
                    // give 1.
                    int pages = Math.Max(1, (groupItems.Count + PageSize - 1) / PageSize);
                    // A saved page past the end is pulled back and written back. For example, page
                    // index 3 becomes 2 when only 3 pages remain. This keeps the Previous and Next
                    // arithmetic working from a valid index.
                    current = Math.Min(current, pages - 1); screen.GroupPages[group] = current;
                    foreach (Entry entry in groupItems.Skip(current * PageSize).Take(PageSize))
                        grid.Children.Add(EntryTile(entry, screen.ListView, token));
                    // An expanded but empty group shows a message under its empty grid instead of
                    // nothing.
                    if (groupItems.Count == 0)
                    {
                        var empty = Text(L("Nothing here yet."), 12, "#A0ADBF");
                        empty.Margin = new Thickness(12);
                        groupHost.Children.Add(empty);
                    }
                    // Previous and Next change the stored page index and filter again. They are
                    // disabled at the ends, so the index only moves within 0 to pages − 1.
                    if (pages > 1)
                    {
                        var nav = Row(); nav.Margin = new Thickness(8, 8, 8, 0);
                        var previous = IconButton("back", L("Previous page"),
                            () => { screen.GroupPages[group]--; ApplyLibraryFilter(); return Task.FromResult(0); }, false);
                        previous.IsEnabled = current > 0;
                        nav.Children.Add(previous);
                        var pageLabel = Text((current + 1) + " / " + pages, 12, "#EEF2F8");
                        // The page label is forced left-to-right, so "2 / 5" does not read
                        // reversed under an Arabic UI.
                        pageLabel.FlowDirection = FlowDirection.LeftToRight;
                        pageLabel.Margin = new Thickness(8, 0, 16, 0);
                        nav.Children.Add(pageLabel);
                        var next = IconButton("next", L("Next page"),
                            () => { screen.GroupPages[group]++; ApplyLibraryFilter(); return Task.FromResult(0); }, false);
                        next.IsEnabled = current < pages - 1;
                        nav.Children.Add(next);
                        groupHost.Children.Add(nav);
                    }
                }
            }
        }

        /// <summary>
        /// Short alias for a translation lookup through UiText.Get.
        /// </summary>
        private static string L(string text) { return UiText.Get(text); }

        /// <summary>
        /// Needs dataDirectory to be set already. It also sets preferencesPath, which
        /// ChangeLanguage uses later. ApplyLanguage runs before the picker handler is attached, so
        /// setting the initial selection does not start a language change.
        /// </summary>
        private void InitializeLanguage()
        {
            preferencesPath = Path.Combine(dataDirectory, "preferences.json");
            UiText.SetLanguage(AppPreferences.Load(preferencesPath).Language);
            var picker = C<ComboBox>("LoginLanguage");
            // Index 0 is English and 1 is Arabic. The handler maps these to "en" and "ar", and
            // ApplyLanguage maps the language back to an index.
            picker.ItemsSource = new[] { "English", "العربية" };
            ApplyLanguage();
            picker.SelectionChanged += delegate
            {
                // The handler skips a cleared selection (index −1) and any selection change made
                // by ApplyLanguage while changingLanguage is set.
                if (!changingLanguage && picker.SelectedIndex >= 0) Run(() => ChangeLanguage(picker.SelectedIndex == 1 ? "ar" : "en"));
            };
        }

        /// <summary>
        /// Sets changingLanguage for the whole update, so assigning the picker's SelectedIndex
        /// below is not treated as a user choice. It copies every translated XAML string into the
        /// window resources and sets the window's flow direction and language. It then refreshes
        /// labels, but account labels only once the shell is visible.
        /// </summary>
        private void ApplyLanguage()
        {
            changingLanguage = true;
            foreach (var item in UiText.Xaml) Window.Resources[item.Key] = L(item.Value);
            Window.Resources["LanguageLabel"] = L("Language");
            Window.FlowDirection = UiText.IsArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Window.Language = System.Windows.Markup.XmlLanguage.GetLanguage(UiText.IsArabic ? "ar" : "en");
            var sidebar = C<Border>("Sidebar");
            // The sidebar divider faces the content: right-to-left layout mirrors the right edge's
            // border onto the left edge, so one thickness serves both directions.
            sidebar.BorderThickness = new Thickness(0, 0, 1, 0);
            C<ComboBox>("LoginLanguage").SelectedIndex = UiText.IsArabic ? 1 : 0;
            UpdateNavigationLabels();
            AutomationProperties.SetName(C<ComboBox>("LoginLanguage"), L("Language"));
            UpdateServerHint();
            if (C<Grid>("Shell").Visibility == Visibility.Visible) UpdateAccountLabels();
            changingLanguage = false;
        }

        private void UpdateNavigationLabels()
        {
            // These four arrays are read in parallel by index. Their lengths and order must stay
            // in step, or a button gets the wrong label, icon or colour, or the loop fails.
            string[] names = { "HomeNav", "LiveNav", "MovieNav", "SeriesNav", "FavoriteNav", "RecentNav", "CatchNav", "MultiNav", "OpenNav", "SettingsNav" };
            string[] labels = { "Home", "Channels", "Movies", "Series", "Favorites", "Recently watched", "Catch up", "Multiview", "Open video", "Settings" };
            string[] icons = { "home", "tv", "film", "series", "heart", "clock", "refresh", "grid", "add", "settings" };
            string[] colors = { "#BCC8DA", "#59CDE2", "#B49AFA", "#E7B766", "#E895B1", "#A8B8D0", "#64BFAE", "#A8B8D0", "#BCC8DA", "#BCC8DA" };
            for (int i = 0; i < names.Length; i++)
            {
                // Each navigation button's content is rebuilt from scratch with a 35-pixel icon
                // column and a label that is trimmed, not wrapped.
                Button b = C<Button>(names[i]);
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                var icon = Icons.Make(icons[i], colors[i]);
                icon.Width = icon.Height = 24; icon.HorizontalAlignment = HorizontalAlignment.Left;
                grid.Children.Add(icon);
                var label = Text(L(labels[i]), 15, "#EEF2F8"); label.TextWrapping = TextWrapping.NoWrap; label.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(label, 1); grid.Children.Add(label);
                b.Content = grid; b.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                b.ToolTip = L(labels[i]); AutomationProperties.SetName(b, L(labels[i]));
            }
        }

        private async Task ChangeLanguage(string language)
        {
            // Choosing the language that is already active does nothing.
            if (UiText.Language == language) { return; }
            // Preferences are reloaded and only Language is changed, so other saved settings are
            // kept. The choice is written to disk before the UI is rebuilt, so a failed save leaves
            // the language unchanged.
            AppPreferences preferences = AppPreferences.Load(preferencesPath);
            preferences.Language = language;
            try { preferences.Save(preferencesPath); }
            catch { throw new PlayerException(L("Language preference could not be saved.")); }
            UiText.SetLanguage(language);
            ApplyLanguage();
            // UpdateHomeChrome runs after ApplyLanguage, so it sees the new language in UiText.
            UpdateHomeChrome();
            // The settings view is rebuilt only when it is showing, so its text appears in the new
            // language.
            if (C<Grid>("Shell").Visibility == Visibility.Visible && section == "settings") { await Settings(); }
        }
    }
}
