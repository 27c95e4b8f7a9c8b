/*
 * Runs the player's license activation and enrollment flow. When the license is not active, it
 * releases open slots and shows the activation gate. It then walks the user through checkout,
 * which needs consent and a receipt file. RunActivation wraps gate actions, disabling the gate
 * while they run and turning failures into enrollment messages. CheckSubscriptionStatus completes
 * a pending request once the license turns active. Enrollment ends by returning to settings or to
 * IPTV setup, depending on activationReturnToSettings. enrollmentDraft, enrollmentStep and
 * checkoutConfig are shared across these methods.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms.Integration;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        /// <summary>
        /// Returns true as soon as license.Ensure succeeds. Otherwise any open slots are disposed
        /// before the gate is shown at step -1.
        /// </summary>
        async Task<bool> EnsureActive(bool force)
        {
            if (await license.Ensure(force)) { return true; }
            if (slots.Count > 0) { await DisposeSlots(); }
            ShowActivation(-1, false);
            return false;
        }

        async Task ExitEnrollment(string message)
        {
            // If activation was opened from settings, the login grid is hidden and the shell shown
            // before Settings is awaited. The message is then written to status in the success
            // colour. Otherwise the message goes to IPTV setup.
            if (activationReturnToSettings)
            {
                HideActivation();
                C<Grid>("Login").Visibility = Visibility.Collapsed;
                C<Grid>("Shell").Visibility = Visibility.Visible;
                await Settings();
                status.Text = message;
                status.Foreground = Brush("#72C9B4");
                return;
            }
            EnterIptvSetup(message);
        }

        async Task RunActivation(Func<Task> action)
        {
            // The gate is disabled during the action to block repeated submits, and it is
            // re-enabled in finally even when the action throws.
            activationGate.IsEnabled = false;
            try { await action(); }
            catch (Exception error)
            {
                // Only EnrollmentException messages are used as error keys; any other exception is
                // reported as network_unavailable.
                activationMessage.Text = EnrollmentError(
                    error is EnrollmentException ? error.Message : "network_unavailable");
                // This error clears the cached checkout config and reloads it, so the next attempt
                // uses fresh payment instructions.
                if (error.Message == "payment_instructions_changed")
                {
                    checkoutConfig = null;
                    LoadCheckoutConfig();
                }
            }
            finally { activationGate.IsEnabled = true; }
        }

        async void LoadCheckoutConfig()
        {
            // configLoading makes overlapping calls return at once and is reset in finally.
            // Because the method is async void, failures are caught here and shown as a connection
            // message.
            if (configLoading) { return; }
            configLoading = true;
            try
            {
                checkoutConfig = await license.GetCheckoutConfig();
                // Country falls back in order: the draft's own value, then the server config's
                // country, then the current region's two-letter code. If reading the region fails,
                // the country stays empty.
                if (String.IsNullOrEmpty(enrollmentDraft.Country))
                {
                    enrollmentDraft.Country = checkoutConfig.country;
                    if (String.IsNullOrEmpty(enrollmentDraft.Country))
                    {
                        try { enrollmentDraft.Country = RegionInfo.CurrentRegion.TwoLetterISORegionName; }
                        catch { }
                    }
                }
                // Step 0 is redrawn only while the gate is still visible, so a late config load
                // does not bring the gate back.
                if (enrollmentStep == 0 && activationGate != null && activationGate.Visibility == Visibility.Visible)
                {
                    ShowActivation(0, false);
                }
            }
            catch
            {
                if (activationMessage != null) { activationMessage.Text = A("Check your internet connection, then retry.", "راجع اتصال الإنترنت ثم حاول مجددًا."); }
            }
            finally { configLoading = false; }
        }

        async Task ChangeLanguageFromActivation()
        {
            // The draft is captured first so entered values survive the redraw at the same step in
            // the other language.
            CaptureEnrollment();
            await ChangeLanguage(UiText.IsArabic ? "en" : "ar");
            ShowActivation(enrollmentStep, false);
        }

        async Task RedeemActivation()
        {
            // Appending "" turns a null Text into an empty string before trimming and
            // upper-casing. For example, " ab12 " is sent as "AB12".
            if (!await license.Activate((code.Text + "").Trim().ToUpperInvariant()))
            {
                activationMessage.Text = ActivationError(license.Error);
            }
            else { await CompleteSubscription(SubscriptionStatus()); }
        }

        /// <summary>
        /// Returns false for non-TextBox sources and for unfocused or read-only fields; otherwise
        /// it returns the result of ArabicNumbers.Normalize.
        /// </summary>
        bool SubmitArabicNumberText(TextChangedEventArgs e)
        {
            TextBox field = e.Source as TextBox;
            if (field == null || !field.IsFocused || field.IsReadOnly) { return false; }
            return ArabicNumbers.Normalize(field);
        }

        async Task SubmitCheckout()
        {
            CaptureEnrollment();
            // Consent and an existing receipt file are checked before any network call. A failed
            // check throws EnrollmentException with its key.
            if (!enrollmentDraft.Consent) { throw new EnrollmentException("consent_required"); }
            if (String.IsNullOrEmpty(enrollmentDraft.ReceiptPath) || !File.Exists(enrollmentDraft.ReceiptPath))
            {
                throw new EnrollmentException("receipt_required");
            }
            activationMessage.Text = A("Sending your request…", "جارٍ إرسال طلبك…");
            CheckoutSession session = await license.CreateCheckout(enrollmentDraft);
            // The receipt is uploaded only when the session reports it is not already there.
            if (!session.ReceiptUploaded)
            {
                license.SetReceipt(enrollmentDraft.ReceiptPath);
                await license.UploadReceipt();
            }
            await license.SubmitCheckout();
            // If submission does not activate the license at once, the gate moves to step 2.
            // CheckSubscriptionStatus finishes the subscription from there once the license
            // becomes active.
            if (!license.Active)
            {
                ShowActivation(2, false);
                return;
            }
            await CompleteSubscription(A(
                "Request sent successfully. Enjoy watching now! Thank you — we will review your transfer and activate your plan automatically.",
                "تم إرسال طلبك بنجاح. استمتع بالمشاهدة حالًا! شكرًا لك، سنراجع التحويل ونفعّل باقتك تلقائيًا."));
        }

        async void CheckSubscriptionStatus()
        {
            // The check is skipped during another check, a busy action or closing. While the gate
            // is visible, it runs only after a request has been submitted.
            if (licenseChecking || busy || closing) { return; }
            bool waitingActivation = activationGate != null && activationGate.Visibility == Visibility.Visible;
            if (waitingActivation && !license.HasSubmittedRequest) { return; }
            licenseChecking = true;
            // wasActive is read before Ensure, so only a change from inactive to active at step 2
            // completes the subscription.
            bool wasActive = license.Active;
            try
            {
                bool active = await license.Ensure(false);
                if (!active && !waitingActivation)
                {
                    if (slots.Count > 0) { await DisposeSlots(); }
                    ShowActivation(-1, false);
                }
                else if (
                    active &&
                    waitingActivation &&
                    !wasActive &&
                    enrollmentStep == 2)
                {
                    await CompleteSubscription(SubscriptionStatus());
                }
            }
            catch { /* Preserves local playback when the account server is temporarily unavailable. */ }
            finally { licenseChecking = false; }
        }

        async Task CompleteSubscription(string message)
        {
            await ExitEnrollment(message);
        }

        async void ScheduleActionLoading(int generation)
        {
            // After 220 ms the indicator is shown only if the same busy operation is still
            // running. A different busyGeneration means that operation has ended.
            await Task.Delay(220);
            if (
                !busy ||
                closing ||
                !Window.IsEnabled ||
                modalDepth > 0 ||
                generation != busyGeneration ||
                C<ContentControl>("Startup").IsVisible) { return; }
            // The overlay is built once, placed at z-index 100, and ignores hit tests so clicks
            // pass through it.
            if (actionLoading == null)
            {
                actionLoading = new Border
                {
                    Background = Brush("#EE18232F"),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(13, 8, 13, 8),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 8, 0, 0),
                    IsHitTestVisible = false
                };
                Panel.SetZIndex(actionLoading, 100);
                ((Grid)Window.Content).Children.Add(actionLoading);
            }
            actionLoading.Child = LoadingIndicator(L("Loading…"), true);
            // The overlay stays collapsed while the player or library indicator is visible, so two
            // spinners never show together.
            actionLoading.Visibility = playerLoading != null && playerLoading.IsVisible
                || libraryLoading != null && libraryLoading.IsVisible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
        }

        void Button(Panel parent, string text, RoutedEventHandler click, bool primary)
        {
            // The background is gold for primary buttons and dark otherwise, with 10 units of
            // space above each button.
            Border border=new Border{CornerRadius=new CornerRadius(6),Background=Brush(primary?"#C19A4A":"#24313E"),Margin=new Thickness(0,10,0,0)};
            Button item=new Button{Content=text,Height=44};
            item.Click+=click;
            border.Child=item;parent.Children.Add(border);
        }
    }
}
