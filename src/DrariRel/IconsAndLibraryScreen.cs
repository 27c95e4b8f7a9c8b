/*
 * Builds pieces of a WPF player interface: it sends a referral payout request and redraws the
 * referral panel, draws line icons from path data, holds the browsing state of one library screen,
 * and maps pointer positions on a timeline to playback times. Icons.Make builds each icon on a
 * 24×24 canvas and scales it down inside a Viewbox. Untinted icons bind their colour to the
 * nearest ancestor Button's Foreground, so they follow that button's styling. Icons.Set caches the
 * icon name in the button's Tag and rebuilds the content only when the name changes.
 * Timeline.Fraction turns a pixel position into a 0..1 fraction, and Timeline.Time turns that
 * fraction into a time within the duration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DrariRel {
public sealed partial class PlayerApp {

/// <summary>
/// rewardRequestId is created only when it is null and is cleared only after a valid response, so a
/// retry after any failure sends the same id again.
/// </summary>
private async Task SubmitReferralPayout(ReferralRewards r, StackPanel body, TextBox field, TextBlock feedback) {
    try {
        if (rewardRequestId == null) rewardRequestId = Guid.NewGuid().ToString();
        RewardRequestResult result = await license.RequestReferralPayout(field.Text, rewardRequestId);
        // A missing result or missing request is raised as the "invalid_response" code, so it
        // reaches the same catch path and error text as server-side enrollment errors.
        if (result == null || result.request == null) throw new EnrollmentException("invalid_response");
        r.payout_request = result.request;
        referralSnapshot = r;
        // The id and the draft are cleared only on success, so the next new request gets a fresh
        // id.
        rewardRequestId = null;
        rewardMessageDraft = "";
        // The body is redrawn from the updated snapshot first; result.created then picks between
        // the "received" text and the "already under review" text.
        RenderReferralBody(body, r, null, false);
        activationMessage.Foreground = Brush("#72C9B4");
        activationMessage.Text = result.created
            ? A("Your payout request was received. Payment is arranged after review.", "تم استلام طلب صرف مكافأتك. يتم ترتيب الإرسال بعد المراجعة.")
            : A("You already have a payout request under review.", "لديك طلب صرف قيد المراجعة بالفعل.");
    } catch (Exception ex) {
        // Only EnrollmentException messages reach ReferralError as codes; every other exception is
        // reported as "network_unavailable".
        feedback.Text = ReferralError(ex is EnrollmentException ? ex.Message : "network_unavailable");
        feedback.Foreground = Brush("#FFB38A");
    }
}
}

public static class Icons {
/// <summary>
/// Path strings use the canvas's 24×24 coordinate space. Only "play" and "saved" are filled shapes;
/// all the other icons are stroked outlines.
/// </summary>
public static FrameworkElement Make(string name, string tint = null) {
    var canvas = new Canvas { Width = 24, Height = 24, IsHitTestVisible = false };
    string data = "";
    bool filled = false;
    switch (name) {
    case "close":
        data = "M6,6 L18,18 M18,6 L6,18";
        break;
    case "delete":
        data = "M4,6 H20 M9,6 V3 H15 V6 M6,6 L7,21 H17 L18,6 M10,10 V17 M14,10 V17";
        break;
    case "download":
        data = "M12,3 V15 M7,10 L12,15 L17,10 M4,16 V21 H20 V16";
        break;
    case "home":
        data = "M3,11 L12,3 L21,11 M5,10 V21 H10 V15 H14 V21 H19 V10";
        break;
    case "info":
        data = "M12,2 A10,10 0 1 1 11.99,2 M12,10 V17 M12,6 V7";
        break;
    case "play":
        data = "M7,4 L20,12 L7,20 Z";
        filled = true;
        break;
    case "pause":
        data = "M8,5 L8,19 M16,5 L16,19";
        break;
    case "stop":
        data = "M6,5 L18,5 Q19,5 19,6 L19,18 Q19,19 18,19 L6,19 Q5,19 5,18 L5,6 Q5,5 6,5 Z";
        break;
    case "back":
        data = "M14,5 L7,12 L14,19 M7,12 L21,12";
        break;
    case "previousEpisode":
        data = "M5,5 V19 M19,5 L8,12 L19,19 Z";
        break;
    case "nextEpisode":
        data = "M19,5 V19 M5,5 L16,12 L5,19 Z";
        break;
    case "next":
        data = "M10,5 L17,12 L10,19 M17,12 L3,12";
        break;
    case "grid":
        data = "M3,3 H10 V10 H3 Z M14,3 H21 V10 H14 Z M3,14 H10 V21 H3 Z M14,14 H21 V21 H14 Z";
        break;
    case "list":
        data = "M8,5 H21 M8,12 H21 M8,19 H21 M3,5 H4 M3,12 H4 M3,19 H4";
        break;
    case "tv":
        data = "M3,5 H21 V18 H3 Z M8,22 H16 M12,18 V22";
        break;
    case "film":
        data = "M3,7 H21 V21 H3 Z M3,7 L2,3 L20,1 L21,5 Z M7,2 L10,6 M14,1 L17,5 M8,12 L16,12 M8,16 L13,16";
        break;
    case "series":
        data = "M3,8 H21 V21 H3 Z M6,4 H18 M9,1 H15 M10,12 L15,15 L10,18 Z";
        break;
    case "sport":
        data = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M12,7 L17,11 L15,16 H9 L7,11 Z M12,7 V3 M17,11 L21,9 M15,16 L18,20 M9,16 L6,20 M7,11 L3,9";
        break;
    case "news":
        data = "M3,3 H21 V21 H3 Z M7,7 H12 V12 H7 Z M16,7 H18 M16,11 H18 M7,16 H18";
        break;
    case "kids":
        data = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M8,9 V10 M16,9 V10 M7,14 Q12,20 17,14";
        break;
    case "music":
        data = "M9,17 V4 L20,2 V15 M9,7 L20,5 M9,17 A3,3 0 1 1 3,17 A3,3 0 1 1 9,17 M20,15 A3,3 0 1 1 14,15 A3,3 0 1 1 20,15";
        break;
    case "microphone":
        data = "M12,2 C9.8,2 8,3.8 8,6 V11 C8,13.2 9.8,15 12,15 C14.2,15 16,13.2 16,11 V6 C16,3.8 14.2,2 12,2 Z M5,10 V11 A7,7 0 0 0 19,11 V10 M12,18 V22 M8,22 H16 M8,6 H11 M8,9 H11";
        break;
    case "moon":
        data = "M20,15 A9,9 0 1 1 9,3 A8,8 0 0 0 20,15 Z";
        break;
    case "bolt":
        data = "M14,2 L5,14 H11 L10,22 L19,10 H13 Z";
        break;
    case "compass":
        data = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M16,8 L14,14 L8,16 L10,10 Z";
        break;
    case "clock":
        data = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M12,6 V12 L16,15";
        break;
    case "globe":
        data = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M3,12 H21 M12,3 C6,7 6,17 12,21 C18,17 18,7 12,3";
        break;
    case "expand":
        data = "M9,4 L4,4 L4,9 M15,4 L20,4 L20,9 M4,15 L4,20 L9,20 M15,20 L20,20 L20,15";
        break;
    case "collapse":
        data = "M4,9 L9,9 L9,4 M15,4 L15,9 L20,9 M4,15 L9,15 L9,20 M15,20 L15,15 L20,15";
        break;
    case "tracks":
        data = "M2,5 H5 L9,2 V12 L5,9 H2 Z M12,4 Q15,7 12,10 M7,14 H22 V23 H7 Z M10,17 H13 M16,17 H19 M10,20 H19";
        break;
    case "subtitles":
        data = "M4,5 H20 Q22,5 22,7 V17 Q22,19 20,19 H4 Q2,19 2,17 V7 Q2,5 4,5 Z M10,9 C9.2,8.3 8.2,8.3 7.3,9 C5.6,10.2 5.6,13.8 7.3,15 C8.2,15.7 9.2,15.7 10,15 M18,9 C17.2,8.3 16.2,8.3 15.3,9 C13.6,10.2 13.6,13.8 15.3,15 C16.2,15.7 17.2,15.7 18,15";
        break;
    case "add":
        data = "M12,4 V20 M4,12 H20";
        break;
    case "settings":
        data = "M4,6 H20 M4,12 H20 M4,18 H20 M8,3 V9 M16,9 V15 M10,15 V21";
        break;
    case "volume":
        data = "M3,9 L7,9 L12,5 L12,19 L7,15 L3,15 Z M16,8 Q20,12 16,16 M19,5 Q25,12 19,19";
        break;
    case "mute":
        data = "M3,9 L7,9 L12,5 L12,19 L7,15 L3,15 Z M17,9 L22,15 M22,9 L17,15";
        break;
    case "refresh":
        data = "M20,10 A8,8 0 1 0 19,17 M20,4 L20,10 L14,10";
        break;
    case "heart":
    // "heart" and "saved" share one outline; only "saved" is filled, and it takes the Accent
    // resource when no tint is given.
    case "saved":
        data = "M12,20 C8,17 3,13 3,8 C3,3 9,2 12,7 C15,2 21,3 21,8 C21,13 16,17 12,20 Z";
        filled = name == "saved";
        break;
    case "rewind":
        data = "M9,4 L12,4 A9,9 0 1 1 3,13";
        break;
    case "forward":
        data = "M15,4 L12,4 A9,9 0 1 0 21,13";
        break;
    }
    // baseBrush is only a starting value: every branch below replaces the stroke, and the fill
    // whenever it is filled. Pause is drawn as two bare lines, so it gets a heavier stroke.
    var baseBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#EDF2FA");
    var path = new Path {
        Data = Geometry.Parse(data),
        Stroke = baseBrush,
        Fill = filled ? baseBrush : Brushes.Transparent,
        StrokeThickness = name == "pause" ? 3 : 1.7,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        StrokeLineJoin = PenLineJoin.Round
    };
    // The precedence is an explicit tint colour first, then the Accent resource for "saved", then
    // a binding to the host Button's Foreground. SetResourceReference follows later changes to the
    // Accent resource.
    if (tint != null) {
        path.Stroke = (Brush)new BrushConverter().ConvertFromString(tint);
        if (filled) path.Fill = path.Stroke;
    } else if (name == "saved") {
        path.SetResourceReference(Shape.StrokeProperty, "Accent");
        path.SetResourceReference(Shape.FillProperty, "Accent");
    } else {
        path.SetBinding(Shape.StrokeProperty, ButtonForeground());
        if (filled) path.SetBinding(Shape.FillProperty, ButtonForeground());
    }
    canvas.Children.Add(path);
    // The rewind and forward arcs are centred at (12,13). A small filled triangle at their open
    // end shows the direction.
    if (name == "rewind" || name == "forward") {
        var arrow = new Path { Data = Geometry.Parse(name == "rewind" ? "M12,0.75 L7.5,4 L12,7.25 Z" : "M12,0.75 L16.5,4 L12,7.25 Z") };
        arrow.SetBinding(Shape.FillProperty, ButtonForeground());
        canvas.Children.Add(arrow);
    }
    if (name == "rewind" || name == "forward") {
        // The "10" label is 16 wide at left 4, so it spans x 4..20 and is centred on x=12, the
        // arc's centre.
        var seconds = new TextBlock {
            Text = "10",
            Width = 16,
            TextAlignment = TextAlignment.Center,
            FontSize = 8.5,
            FontFamily = new FontFamily("Segoe UI"),
            FontWeight = FontWeights.SemiBold
        };
        seconds.SetBinding(TextBlock.ForegroundProperty, ButtonForeground());
        Canvas.SetLeft(seconds, 4);
        Canvas.SetTop(seconds, 8.5);
        canvas.Children.Add(seconds);
    }
    // In Arabic, only back and next are mirrored. The Viewbox below forces LeftToRight, so a
    // right-to-left parent does not mirror the other icons.
    if (UiText.IsArabic) {
        if (name == "back" || name == "next") canvas.LayoutTransform = new ScaleTransform(-1, 1);
    }
    // Volume and mute are scaled to 18 px; every other icon is scaled to 22 px.
    double size = name == "volume" || name == "mute" ? 18 : 22;
    return new Viewbox {
        FlowDirection = FlowDirection.LeftToRight,
        Width = size,
        Height = size,
        Child = canvas,
        Stretch = Stretch.Uniform,
        IsHitTestVisible = false
    };
}

/// <summary>
/// Binds to the Foreground of the first Button ancestor, so the icon's colour follows the button's
/// state changes without being set again.
/// </summary>
private static Binding ButtonForeground() {
    return new Binding("Foreground") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Button), 1) };
}

public static void Set(Button button, string icon, string label) {
    // A Tag that is not a string reads as null here, so the content is rebuilt. The label is
    // localized on every call, even when the icon is unchanged.
    if (button.Tag as string != icon) {
        button.Content = Make(icon);
        button.Tag = icon;
    }
    label = UiText.Get(label);
    button.ToolTip = label;
    AutomationProperties.SetName(button, label);
}
}

/// <summary>
/// Holds the state of one browsing level; Parent links to the screen it was opened from. A non-null
/// Categories list makes this a category screen. For movie or series category screens, a non-blank
/// Query switches the screen to title search results. For example, with Kind "series" and Query
/// "abc", ShowingCategories and DisplayList are false whatever ListView holds. With Query empty,
/// DisplayList equals ListView.
/// </summary>
internal sealed class LibraryScreen {
public LibraryScreen() { }
public LibraryScreen(string kind) { Kind = kind; }
public string Kind;
public string Title;
public string Subtitle;
public string CategoryId;
public List<Category> Categories;
public LibraryScreen Parent;
public int Page;
public bool ListView;
public bool Loading;
public int? SelectedSeason;
public Entry SourceEntry;
public double Offset;
public bool IsCategories { get { return Categories != null; } }
public bool SearchAllTitles { get { return IsCategories && (Kind == "movie" || Kind == "series"); } }
public bool ShowingCategories { get { return IsCategories && (!SearchAllTitles || string.IsNullOrWhiteSpace(Query)); } }
public bool DisplayList { get { return (!SearchAllTitles || ShowingCategories) && ListView; } }
public bool IsCatchUp { get { return Kind == "catchup" || Kind == "programs"; } }
public string Query = "";
public List<Entry> Items = new List<Entry>();
public HashSet<string> ClosedGroups = new HashSet<string>();
public Dictionary<string, int> GroupPages = new Dictionary<string, int>();
public Dictionary<int, string> Seasons = new Dictionary<int, string>();
// What the screen was opened from, in the form OpenCategory records; NeedsRefresh marks it for one
// reload when it is shown again.
public List<string> Started = new List<string>();
public bool NeedsRefresh;
}

public static class Timeline {
/// <summary>
/// The thumb's centre travels from thumbWidth/2 to width − thumbWidth/2. For example, with width
/// 200, thumb 20 and x 110: (110−10)/180 ≈ 0.556. The result is 0 for a non-finite x or a track no
/// wider than the thumb.
/// </summary>
public static double Fraction(double x, double width, double thumbWidth) {
    if (double.IsNaN(x) || double.IsInfinity(x) || width <= thumbWidth || width <= 0) return 0;
    return Math.Max(0, Math.Min(1, (x - thumbWidth / 2) / (width - thumbWidth)));
}

public static long Time(double fraction, long duration) {
    // The fraction is clamped to 0..1 and rounded, then capped at duration−1, so the end is never
    // reached exactly. For example, with duration 1000, fraction 1 gives 999 and fraction 0.5
    // gives 500. A non-positive duration gives 0.
    if (duration > 0) return Math.Max(0, Math.Min(duration - 1, (long)Math.Round(Math.Max(0, Math.Min(1, fraction)) * duration)));
    return 0;
}
}
}
