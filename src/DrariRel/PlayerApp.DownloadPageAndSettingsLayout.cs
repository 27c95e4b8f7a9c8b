/*
 * Builds the downloads page and a set of layout helpers for the settings pages. DrawDownloads
 * rebuilds the whole download panel from a snapshot of jobs each time it runs. Its buttons change
 * the fields downloadTab, downloadSeries, downloadSeason and downloadPendingOpen and then call it
 * again, so those fields carry the view between redraws. DownloadRow builds one job card and
 * registers a refresh delegate in downloadRows under the job id, so a card's progress can change
 * without a full redraw. The settings helpers stack on one another (SettingsText, then
 * SettingsWords, then SettingsHeading, then SettingsDisclosure inside SettingsCard), and
 * PreferenceChanged reports its save result through the status text that DrawDownloads recreates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Globalization;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        void DrawDownloads()
        {
            // Nothing can be drawn until the panel exists.
            if (downloadPanel == null) return;
            // With no downloads store, the page shows only the storage error and a retry button
            // that runs ShowDownloads again.
            if (downloads == null)
            {
                downloadPanel.Children.Clear();
                downloadPanel.Children.Add(Header(A("Downloads", "التنزيلات"), downloadStorageError, Button(A("Try again", "حاول مجددًا"), ShowDownloads, false)));
                return;
            }

            var previousOffset = downloadScroll.VerticalOffset;
            downloadPanel.Children.Clear();
            // The old refresh delegates point at elements that are about to be thrown away, so
            // they are dropped; each DownloadRow call below registers a new one.
            downloadRows.Clear();
            var jobs = downloads.Snapshot();
            // Joins id, status and error for every job, e.g. "7:queued:|9:ready:", so a change in
            // any job's status or error gives a different string.
            downloadSignature = string.Join("|", jobs.Select(j => j.Id + ":" + j.Status + ":" + j.Error));
            var ready = jobs.Where(j => j.Status == "ready").ToList();
            // Every job whose status is not "ready" counts as a transfer, whatever state it is in.
            var active = jobs.Where(j => j.Status != "ready").ToList();

            var actions = Row();
            // The count covers saved videos only, but the size sums Received over all jobs,
            // including partial transfers.
            downloadPanel.Children.Add(Header(A("Downloads", "التنزيلات"), ready.Count + " " + A("saved videos", "فيديو محفوظ") + " · " + DownloadSize(jobs.Sum(j => j.Received)), actions));
            var plan = new DockPanel { Margin = new Thickness(0, 0, 0, 18) };
            var view = Button(A("View subscription", "عرض الاشتراك"), () => { ShowDownloadPlan(); return Task.FromResult(0); }, false);
            DockPanel.SetDock(view, Dock.Right);
            plan.Children.Add(view);
            plan.Children.Add(Text(A("Included with paid plans of one year or more. Not included in the free trial.", "متاحة للاشتراك المدفوع سنة فأكثر، وغير مشمولة في التجربة المجانية."), 13, "#87C5AE"));
            downloadPanel.Children.Add(plan);
            if (active.Count > 0)
            {
                // Whether the expander is open is kept in downloadPendingOpen, so it survives the
                // redraws that its rows trigger.
                var transfers = new Expander { Header = A("Transfers", "التنزيلات الجارية") + " · " + active.Count, IsExpanded = downloadPendingOpen, Margin = new Thickness(0, 0, 0, 18) };
                var stack = new StackPanel();
                foreach (var job in active) stack.Children.Add(DownloadRow(job));
                transfers.Content = stack;
                transfers.Expanded += delegate { downloadPendingOpen = true; };
                transfers.Collapsed += delegate { downloadPendingOpen = false; };
                downloadPanel.Children.Add(transfers);
            }
            var tabs = Row();
            foreach (var item in new[] { new { Key = "movie", Title = A("Movies", "الأفلام") }, new { Key = "episode", Title = A("Series", "المسلسلات") } })
            {
                string kind = item.Key;
                // Switching tabs clears downloadSeries, so the Series tab always reopens on its
                // grid of series rather than on one series.
                tabs.Children.Add(Button(item.Title, () => { downloadTab = kind; downloadSeries = null; DrawDownloads(); return Task.FromResult(0); }, downloadTab == kind));
            }
            tabs.Margin = new Thickness(0, 0, 0, 16);
            downloadPanel.Children.Add(tabs);
            // Only ready jobs of the current kind are listed, newest first; every later branch
            // depends on this order.
            var visible = ready.Where(j => j.Entry.Kind == downloadTab).OrderByDescending(j => j.Created).ToList();
            if (downloadTab == "movie")
            {
                foreach (var job in visible) downloadPanel.Children.Add(DownloadRow(job));
            }
            else if (downloadSeries == null)
            {
                // Series view with nothing chosen: one tile per SeriesId. Because visible is
                // sorted newest first, group.First() is the most recent episode, and it supplies
                // the poster and the name.
                var grid = new UniformGrid { Columns = 4 };
                foreach (var group in visible.GroupBy(j => j.Entry.SeriesId))
                {
                    string id = group.Key; var first = group.First();
                    var tile = Button(first.SeriesName ?? first.Entry.Name, () => { downloadSeries = id; downloadSeason = 0; DrawDownloads(); return Task.FromResult(0); }, false);
                    tile.Margin = new Thickness(6); tile.Padding = new Thickness(16); tile.MinHeight = 170; tile.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    var content = new StackPanel();
                    content.Children.Add(DownloadPoster(first, 110, 140));
                    content.Children.Add(Text(first.SeriesName ?? first.Entry.Name, 17, "#EEF2F8"));
                    content.Children.Add(Text(group.Count() + " " + A("saved episodes", "حلقة محفوظة"), 12, "#A0B7B0"));
                    tile.Content = content;
                    grid.Children.Add(tile);
                }
                downloadPanel.Children.Add(grid);
            }
            else
            {
                var episodes = visible.Where(j => j.Entry.SeriesId == downloadSeries).ToList();
                var back = Button(A("All series", "كل المسلسلات"), () => { downloadSeries = null; DrawDownloads(); return Task.FromResult(0); }, false);
                downloadPanel.Children.Add(back);
                var seasons = episodes.Select(j => j.Entry.SeasonNumber).Distinct().OrderBy(n => n).ToList();
                // With seasons [2, 3] and downloadSeason 0, this picks 2. If there are no
                // episodes, FirstOrDefault gives 0.
                if (!seasons.Contains(downloadSeason)) downloadSeason = seasons.FirstOrDefault();
                var select = new ComboBox { ItemsSource = seasons, SelectedItem = downloadSeason, MinWidth = 100, Margin = new Thickness(12, 0, 0, 0) };
                var choose = Row();
                choose.Margin = new Thickness(0, 16, 0, 12);
                choose.Children.Add(Text(A("Season", "الموسم"), 14, "#EEF2F8"));
                choose.Children.Add(select);
                downloadPanel.Children.Add(choose);
                // The handler is attached after SelectedItem was set, so the initial selection
                // does not trigger a redraw. The cast works because ItemsSource is a list of ints.
                select.SelectionChanged += delegate { downloadSeason = (int)select.SelectedItem; DrawDownloads(); };
                foreach (var job in episodes.Where(j => j.Entry.SeasonNumber == downloadSeason).OrderBy(j => j.Entry.EpisodeNumber))
                    downloadPanel.Children.Add(DownloadRow(job));
            }
            // visible counts the whole tab, so inside one series the empty message appears only
            // when the tab has no saved items at all.
            if (visible.Count == 0)
            {
                var empty = Text(A("Your downloads appear here. Use the download button on a movie or episode.", "تظهر تنزيلاتك هنا. اضغط علامة التحميل على أي فيلم أو حلقة."), 17, "#9EB2AC");
                empty.Margin = new Thickness(15, 35, 15, 35);
                downloadPanel.Children.Add(empty);
            }
            // status is replaced on every redraw, and PreferenceChanged writes its messages to the
            // current instance.
            status = Text("", 12, "#EEF2F8"); downloadPanel.Children.Add(status);
            downloadScroll.ScrollToVerticalOffset(previousOffset);
        }

        /// <summary>
        /// Builds one job card with an action column on the right, a poster on the left and text
        /// plus progress in the middle. The returned element does not change later; only the label,
        /// estimate and bar inside it do.
        /// </summary>
        FrameworkElement DownloadRow(DownloadJob j)
        {
            var border = new Border { Background = Brush("#142027"), BorderBrush = Brush("#2B3C43"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), Padding = new Thickness(16), Margin = new Thickness(0, 0, 0, 10) };
            var dock = new DockPanel();
            var actions = Row(); DockPanel.SetDock(actions, Dock.Right);
            bool running = j.Status == "downloading" || j.Status == "queued";
            // Play when ready, Pause while downloading or queued, Resume otherwise.
            var row = new DownloadRowState { app = this, j = j, running = running };
            actions.Children.Add(Button(j.Status == "ready" ? A("Play", "تشغيل") : running ? A("Pause", "إيقاف مؤقت") : A("Resume", "استكمال"), row.Start, j.Status == "ready"));
            actions.Children.Add(Button(A("Delete", "حذف"), row.Remove, false));
            dock.Children.Add(actions);
            var image = DownloadPoster(j, 48, 68); image.Margin = new Thickness(0, 0, 16, 0); DockPanel.SetDock(image, Dock.Left);
            dock.Children.Add(image);
            var content = new StackPanel { Margin = new Thickness(0, 0, 18, 0) };
            content.Children.Add(Text(j.Entry.Name, 16, "#EEF2F8"));
            var label = Text("", 12, "#9BB2A9");
            label.Margin = new Thickness(0, 6, 0, 6);
            content.Children.Add(label);
            var estimate = Text("", 14, "#B9F2DA");
            estimate.FlowDirection = FlowDirection.LeftToRight;
            estimate.TextAlignment = UiText.IsArabic ? TextAlignment.Right : TextAlignment.Left;
            estimate.Margin = new Thickness(0, 0, 0, 8);
            content.Children.Add(estimate);
            // The bar works on a 0 to 1 fraction and is hidden for finished jobs.
            var bar = new ProgressBar { Height = 4, Minimum = 0, Maximum = 1, Visibility = j.Status == "ready" ? Visibility.Collapsed : Visibility.Visible };
            content.Children.Add(bar);
            Action<DownloadJob> update = delegate(DownloadJob current)
            {
                label.Text = DownloadStatus(current);
                estimate.Text = DownloadProgressText(current);
                // The fraction is clamped to 0 to 1 and is 0 when the total size is unknown.
                // Example: 300 of 1200 bytes gives 0.25.
                double percent = current.Total > 0 ? Math.Min(1.0, Math.Max(0.0, (double)current.Received / current.Total)) : 0.0;
                if (current.Status != "ready")
                {
                    // The total is still unknown and the bar is already indeterminate, so Value is
                    // set to at least 0.08.
                    if (current.Total <= 0 && bar.IsIndeterminate) bar.Value = Math.Max(0.08, percent);
                    else if (current.Total > 0)
                    {
                        // When leaving indeterminate mode, Value is set to the fraction first, so
                        // the animation starts there and not from an old value.
                        if (bar.IsIndeterminate) bar.Value = percent;
                        bar.IsIndeterminate = false;
                        // Animates to the new fraction over 650 ms. SnapshotAndReplace starts from
                        // the current animated value, so frequent updates move the bar smoothly
                        // instead of jumping.
                        var animation = new DoubleAnimation(percent, TimeSpan.FromMilliseconds(650)) { DecelerationRatio = 0.18 };
                        bar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
                    }
                    else bar.IsIndeterminate = true;
                }
            };
            // Fills the card once now; the same delegate is kept for later refreshes and replaces
            // any earlier entry for this id.
            update(j);
            downloadRows[j.Id] = update;
            dock.Children.Add(content);
            border.Child = dock;
            return border;
        }

        TextBlock SettingsText(string value, double size = 14, string color = "#EEF2F8")
        {
            // Text is one point smaller than asked, with a floor of 11: 17 becomes 16, and 12 and
            // 11 both become 11.
            return Text(value, Math.Max(11, size - 1), color);
        }

        Grid SettingsPageHeader(string title, string subtitle, UIElement actions = null)
        {
            // Expects Header's first child to be a StackPanel of TextBlocks (title, then optional
            // subtitle). If that child is some other element, the sizes are left unchanged.
            var header = Header(title, subtitle, actions);
            var heading = header.Children[0] as StackPanel;
            if (heading != null)
            {
                ((TextBlock)heading.Children[0]).FontSize = 26;
                if (heading.Children.Count > 1) ((TextBlock)heading.Children[1]).FontSize = 12;
            }
            return header;
        }

        Border SettingsCard(UIElement content, bool accent = false)
        {
            // accent switches both the background and the border colours.
            return new Border { Child = content, Padding = new Thickness(22), Margin = new Thickness(0, 0, 0, 14), CornerRadius = new CornerRadius(16), Background = Brush(accent ? "#122B27" : "#141D28"), BorderBrush = Brush(accent ? "#285B4F" : "#283442"), BorderThickness = new Thickness(1) };
        }

        StackPanel SettingsWords(string title, string subtitle = null, double size = 17)
        {
            var stack = new StackPanel();
            var heading = SettingsText(title, size, "#EEF2F8");
            heading.FontWeight = FontWeights.SemiBold;
            stack.Children.Add(heading);
            // A null or empty subtitle adds no second line, so SettingsPageHeader-style index
            // checks see one child.
            if (!string.IsNullOrEmpty(subtitle))
            {
                var body = SettingsText(subtitle, 12, "#A0ADBF");
                body.Margin = new Thickness(0, 6, 0, 0);
                stack.Children.Add(body);
            }
            return stack;
        }

        FrameworkElement SettingsHeading(string icon, string title, string summary = null)
        {
            var grid = new Grid();
            // A fixed 42 px column keeps the titles aligned whatever the icon's width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            var mark = Icons.Make(icon, "#72C9B4"); mark.VerticalAlignment = VerticalAlignment.Top; mark.Margin = new Thickness(0, 2, 12, 0);
            grid.Children.Add(mark);
            var words = SettingsWords(title, summary, 15); Grid.SetColumn(words, 1); grid.Children.Add(words);
            return grid;
        }

        Border SettingsDisclosure(string key, string icon, string title, string summary, UIElement content, bool expanded = false)
        {
            var inner = new Border { Child = content, Padding = new Thickness(10, 12, 10, 6) };
            // Tag carries the key, so the expander can be found by it later; the expanded state
            // comes only from the argument.
            var expander = new Expander
            {
                Tag = key,
                Header = SettingsHeading(icon, title, summary),
                Content = inner,
                IsExpanded = expanded,
                Foreground = Brush("#EEF2F8"),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            AutomationProperties.SetName(expander, title);
            var card = SettingsCard(expander);
            // The card's usual 22 px padding is cut to 10, because the expander and the inner
            // border add their own space.
            card.Padding = new Thickness(10);
            return card;
        }

        Grid SettingsRow(string name, string title, string hint, FrameworkElement control)
        {
            // Tag holds the setting name, so the row can be identified by it.
            var grid = new Grid { Tag = name, Margin = new Thickness(0, 13, 0, 13) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
            grid.RowDefinitions.Add(new RowDefinition { Height = Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = Auto });
            var words = SettingsWords(title, hint, 14);
            words.Margin = new Thickness(0, 0, 20, 0);
            grid.Children.Add(words);
            control.MinHeight = 38;
            if (control is Control) ((Control)control).FontSize = 13;
            control.HorizontalAlignment = HorizontalAlignment.Stretch;
            Grid.SetColumn(control, 1); grid.Children.Add(control);
            // The control gets the row's title and hint as its accessible name and help text.
            AutomationProperties.SetName(control, title);
            AutomationProperties.SetHelpText(control, hint);
            grid.SizeChanged += delegate
            {
                // Below 590 px the control moves under the text (row 1, column 0) and the 240 px
                // column shrinks to 0. At 600 px it returns to the side.
                bool narrow = grid.ActualWidth < 590;
                grid.ColumnDefinitions[1].Width = narrow ? new GridLength(0) : new GridLength(240);
                Grid.SetColumn(control, narrow ? 0 : 1); Grid.SetRow(control, narrow ? 1 : 0);
                control.Margin = narrow ? new Thickness(0, 10, 0, 0) : new Thickness(0);
            };
            return grid;
        }

        static void SettingsDivider(StackPanel stack)
        {
            stack.Children.Add(new Border { Height = 1, Background = Brush("#283442"), Margin = new Thickness(0, 2, 0, 2) });
        }

        Grid SettingsColumns(params FrameworkElement[] items)
        {
            var grid = new Grid();
            // One equal column per item, plus one Auto row per item so that the narrow layout has
            // rows to stack into. There is 7 px between neighbours, no gap at the outer edges, and
            // 14 px below.
            for (int i = 0; i < items.Length; i++) { grid.ColumnDefinitions.Add(new ColumnDefinition()); grid.RowDefinitions.Add(new RowDefinition { Height = Auto }); Grid.SetColumn(items[i], i); items[i].Margin = new Thickness(i == 0 ? 0 : 7, 0, i == items.Length - 1 ? 0 : 7, 14); grid.Children.Add(items[i]); }
            grid.SizeChanged += delegate
            {
                // Below 650 px each item takes its own row and spans all columns; at that width
                // the margins become 12 px below each item.
                bool narrow = grid.ActualWidth < 650;
                for (int i = 0; i < items.Length; i++) { Grid.SetColumn(items[i], narrow ? 0 : i); Grid.SetRow(items[i], narrow ? i : 0); Grid.SetColumnSpan(items[i], narrow ? items.Length : 1); items[i].Margin = narrow ? new Thickness(0, 0, 0, 12) : new Thickness(i == 0 ? 0 : 7, 0, i == items.Length - 1 ? 0 : 7, 14); }
            };
            return grid;
        }

        void PreferenceChanged()
        {
            try
            {
                // The state path is worked out on first save and kept for later saves.
                if (String.IsNullOrEmpty(statePath)) statePath = DrariRel.UserState.FilePath(dataDirectory, account);
                saved.Save(statePath);
                status.Text = A("Saved automatically", "تم حفظ التغيير تلقائيًا");
                status.Foreground = Brush("#72C9B4");
            }
            catch { status.Text = A("This change works for this session, but could not be saved on this device.", "التغيير يعمل في الجلسة الحالية، لكن تعذر حفظه على الجهاز."); status.Foreground = Brush("#FFB38A"); }
        }

        void DetailLine(StackPanel panel, string label, string value, bool ltr = false)
        {
            var grid = new Grid { Margin = new Thickness(0, 7, 0, 7) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(145) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            var name = SettingsText(label, 12, "#A0ADBF"); name.Margin = new Thickness(0, 0, 14, 0);
            grid.Children.Add(name);
            // A null value shows the "not available" text; ltr keeps values such as ids
            // left-to-right inside right-to-left text.
            var detail = SettingsText(value ?? A("Not available", "غير متاح"), 14, "#EEF2F8");
            if (ltr) detail.FlowDirection = FlowDirection.LeftToRight;
            Grid.SetColumn(detail, 1); grid.Children.Add(detail);
            panel.Children.Add(grid);
        }

        string PlanName(string plan)
        {
            if (plan == "lifetime") return A("Lifetime", "مدى العمر");
            if (plan == "two_years") return A("Two years", "سنتان");
            if (plan == "trial") return A("Free trial", "تجربة مجانية");
            // Any other plan code, including null, shows the no-plan text.
            return plan == "year" ? A("One year", "سنة واحدة") : A("No active plan", "لا توجد باقة سارية");
        }

        string SubscriptionStatus()
        {
            // For an inactive licence, a suspension message comes first, then the
            // submitted-request message, then the plan prompt.
            if (!license.Active)
                return license.AccessStatus == "suspended" ? A("Subscription suspended", "الاشتراك موقوف مؤقتًا") : (license.HasSubmittedRequest ? A("Review your subscription status", "راجع حالة اشتراكك") : A("Choose your Edge plan", "اختر باقة Edge المناسبة لك"));
            // An active trial is shown as under review; every other active plan is shown as
            // active.
            return PlanName(license.Claims.plan) + " · " + (license.Claims.plan == "trial" ? A("Under review", "قيد المراجعة") : A("Active", "مفعّل"));
        }

        string LocalDate(long seconds)
        {
            // Input is Unix seconds; zero or a negative value shows "not available".
            if (seconds <= 0) return A("Not available", "غير متاح");
            // 86400 becomes 2 Jan 1970 UTC before conversion to local time. Out-of-range values
            // throw inside AddSeconds and are caught below.
            try { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString("d MMM yyyy", CultureInfo.GetCultureInfo(UiText.IsArabic ? "ar-AE" : "en-GB")); }
            catch { return A("Not available", "غير متاح"); }
        }

        /// <summary>
        /// The decimal divisor avoids integer truncation: 1999 gives "19.99" and -500 gives
        /// "-5.00".
        /// </summary>
        string Money(int cents) { return (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture) + A(" USD", " دولار"); }

        FrameworkElement StatusPill(string text, string tint = "#72C9B4")
        {
            var label = SettingsText(text, 12, tint); label.FontWeight = FontWeights.SemiBold;
            // The background follows whether tint is the default colour; any other tint gets the
            // second background.
            return new Border { Child = label, Background = Brush(tint == "#72C9B4" ? "#203F36" : "#42342A"), CornerRadius = new CornerRadius(12), Padding = new Thickness(11, 5, 11, 5), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 12) };
        }

    }
}
