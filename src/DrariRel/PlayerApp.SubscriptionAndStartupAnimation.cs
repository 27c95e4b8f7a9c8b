/*
 * Builds the subscription and invitation-reward pages in the settings panel and plays the startup
 * intro before the main view appears. Both settings pages rebuild their controls from the shared
 * license object or from the cached referralSnapshot. Referral loads use referralLoadGeneration so
 * that only the latest request may redraw the page. The intro expects ShowStartup to create its
 * visuals before StartStartupAnimation hooks per-frame rendering. AdvanceStartup or
 * CancelStartupAnimation completes startupIntro, and FinishStartup waits on it before fading the
 * intro out. The rest are thin event handlers and navigation shortcuts.
 */
namespace DrariRel {
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

public sealed partial class PlayerApp {

    /// <summary>
    /// Appends the whole subscription page to panel on each call, reading status from license. The
    /// status card comes first, then the rewards link card, the details disclosure, an optional
    /// support form and a help disclosure.
    /// </summary>
    private void SubscriptionCenter(StackPanel panel){
        panel.Children.Add(SettingsPageHeader(
            A("Your Edge subscription", "إدارة اشتراك Edge"),
            A("Your plan, its status and help when you need it.", "باقتك وحالتها، والتواصل معنا وقت الحاجة.")));
        // Trial and paid both require an active license, so an inactive license is neither, and
        // its label comes from AccessStatus instead. When active, Claims is read without a null
        // check, so an active license is expected to carry claims.
        var active = license.Active;
        var trial = active && license.Claims.plan == "trial";
        var paid = active && !trial;
        // Labels are checked in order: paid, then trial, then cancelled, then suspended, and
        // anything else becomes "Action needed". Only a paid plan gets the green pill; every other
        // state gets the amber one.
        var statusLabel = paid ? A("Active", "مفعّل") : trial ? A("Payment under review", "الدفع قيد المراجعة") :
            license.AccessStatus == "cancelled" ? A("Request cancelled", "الطلب ملغى") :
            license.AccessStatus == "suspended" ? A("Temporarily suspended", "موقوف مؤقتًا") :
            A("Action needed", "يحتاج إلى متابعة");
        var body=new StackPanel();
        body.Children.Add(StatusPill(statusLabel, paid ? "#72C9B4" : "#F0BE83"));
        // The plan name comes from the claims if present, otherwise from the pending checkout,
        // otherwise PlanName receives null.
        var plan=SettingsText(PlanName(license.Claims != null ? license.Claims.plan : license.Checkout != null ? license.Checkout.plan : null),30,"#EEF2F8");
        plan.FontWeight=FontWeights.SemiBold;
        body.Children.Add(plan);
        if(active){
            var expires=license.Claims.expires;
            // An expiry of 0 means the plan never expires, so no date or countdown is shown.
            Note(body, expires==0 ? A("Your plan has no expiry date.", "باقتك بدون تاريخ انتهاء.") : (trial ? A("Trial available until ", "التجربة متاحة حتى ") : A("Valid until ", "ساري حتى ")) + LocalDate(expires));
            if(expires>0){
                // Expiry and UtcNow are in seconds, and the day count is rounded up. For example,
                // 1.5 days left gives 2 days remaining, while 0.3 or exactly 1 day gives 1 and
                // shows the "less than a day" note.
                var days=(int)Math.Ceiling((expires-EdgeLicense.UtcNow)/86400.0);
                Note(body, days<=1 ? A("Less than a day remaining.", "متبقٍ أقل من يوم.") : days.ToString(CultureInfo.InvariantCulture)+A(" days remaining", " يومًا متبقيًا"));
            }
        }
        if(!paid) Note(body, SubscriptionStatus());
        var actions=new WrapPanel { Margin=new Thickness(0,8,0,0) };
        if(active) actions.Children.Add(WizardButton(activationReturnToSettings ? A("Back to settings", "الرجوع للإعدادات") : A("Continue watching", "متابعة المشاهدة"), () => CompleteSubscription(SubscriptionStatus()), true));
        // The renew or review button is hidden only for an active paid lifetime plan. Clearing
        // checkoutConfig before ShowActivation(0,…) makes the activation flow start from its first
        // step without reusing an earlier checkout setup.
        if(!paid || license.Claims.plan!="lifetime")
            actions.Children.Add(WizardButton(paid ? A("Renew subscription", "تجديد الاشتراك") : A("Review / submit a request", "مراجعة أو إرسال طلب"), () => { checkoutConfig=null; ShowActivation(0,false); return Task.FromResult(0); }, !active));
        // Refresh re-verifies the stored license and shows a connection message on any exception.
        // SetBusy is always reset in finally.
        actions.Children.Add(WizardButton(A("Refresh status", "تحديث الحالة"), async () => {
            SetBusy(true);
            try { await VerifyStoredLicense(); }
            catch { Error(A("Could not check the subscription. Check your connection.", "تعذر التحقق من الاشتراك. راجع اتصالك.")); }
            finally { SetBusy(false); }
        }, false));
        // Overwrites whatever margins the buttons had so that every action in the wrap panel gets
        // the same spacing.
        foreach(FrameworkElement action in actions.Children) action.Margin=new Thickness(0,6,10,0);
        body.Children.Add(actions);
        panel.Children.Add(SettingsCard(body, true));
        var referral=new DockPanel();
        var referralAction=WizardButton(A("View rewards", "عرض المكافآت"), () => { ShowActivation(4,true); return Task.FromResult(0); }, false);
        referralAction.Margin=new Thickness(16,0,0,0);
        DockPanel.SetDock(referralAction,Dock.Right);
        referral.Children.Add(referralAction);
        referral.Children.Add(SettingsHeading("heart", A("Invitations & rewards", "الدعوات والمكافآت"), A("Subscribers, earned rewards and payout requests.", "المشتركون من دعوتك، ورصيد المكافآت وطلبات الصرف.")));
        panel.Children.Add(SettingsCard(referral, false));
        var details=new StackPanel();
        DetailLine(details, A("User code", "رمز المستخدم"), license.UserCode, true);
        if(license.Checkout!=null){ DetailLine(details, A("Request number", "رقم الطلب"), license.Checkout.order_id, true); DetailLine(details, A("Contact", "وسيلة التواصل"), license.Checkout.contact, true); }
        var copyCode=WizardButton(A("Copy user code", "نسخ رمز المستخدم"), () => { Clipboard.SetText(license.UserCode); activationMessage.Text=A("User code copied.","تم نسخ رمز المستخدم."); return Task.FromResult(0); });
        copyCode.HorizontalAlignment=HorizontalAlignment.Left;
        details.Children.Add(copyCode);
        panel.Children.Add(SettingsDisclosure("subscription-details", "info", A("Subscription details", "بيانات الاشتراك"),
            A("User code, request number and registered contact", "رمز المستخدم ورقم الطلب ووسيلة التواصل المسجلة"), details, false));
        // The follow-up form exists only while the checkout is in the submitted state.
        if(license.Checkout!=null && license.Checkout.State=="submitted"){
            var support=new StackPanel();
            Note(support, A("Your message is linked to this subscription. We will reply using your registered contact.", "رسالتك مرتبطة بهذا الاشتراك، وسنرد عبر وسيلة التواصل المسجلة."));
            var message=FormField(support,A("Your message","رسالتك"),subscriptionMessageDraft,1000);
            message.Tag="subscription-message";
            message.AcceptsReturn=true; message.Height=86; message.TextWrapping=TextWrapping.Wrap; message.VerticalContentAlignment=VerticalAlignment.Top;
            var feedback=SettingsText("",12,"#72C9B4"); feedback.Margin=new Thickness(0,10,0,0);
            // The button variable is declared before the lambda so the lambda can disable and
            // re-enable it. It is assigned before the button can be clicked.
            Button send=null;
            Func<Task> sendMessage = async () => {
                var text=message.Text.Trim(); feedback.Text="";
                // The limit of 3 to 1,000 trimmed characters matches the field's maximum length.
                // The button already stays disabled below 3 characters, so this mainly guards the
                // upper bound.
                if(text.Length<3 || text.Length>1000){ feedback.Text=A("Write a message of 3 to 1,000 characters.","اكتب رسالة من 3 إلى 1000 حرف."); return; }
                SetBusy(true); send.IsEnabled=false;
                // On success the draft is cleared and the license is re-verified so that the
                // status reflects the new follow-up. On failure the "remote_error:" prefix is
                // stripped before SubscriptionMessageError maps the message, and the button is
                // re-enabled only if the text is still long enough.
                try { await license.SendFollowup(text); message.Text=""; feedback.Text=A("Message sent.","تم إرسال الرسالة."); await VerifyStoredLicense(); }
                catch(Exception ex){ feedback.Text=SubscriptionMessageError(ex.Message.Replace("remote_error:","")); message.IsEnabled=true; send.IsEnabled=message.Text.Trim().Length>=3; }
                finally { SetBusy(false); }
            };
            send=WizardButton(A("Send message","إرسال الرسالة"), sendMessage); send.Tag="send-subscription-message";
            send.IsEnabled=message.Text.Trim().Length>=3;
            send.HorizontalAlignment=HorizontalAlignment.Left;
            message.TextChanged += (s,a) => send.IsEnabled=message.Text.Trim().Length>=3;
            support.Children.Add(send);
            support.Children.Add(feedback);
            panel.Children.Add(SettingsDisclosure("subscription-support", "info", A("Contact us about your subscription", "تواصل بخصوص اشتراكك"),
                A("Ask a question or follow up on your request", "استفسار أو متابعة للطلب"), support, false));
        }
        var help=new StackPanel();
        Note(help,A("Approval is checked automatically while Edge is online. New subscriptions do not need an activation code. Edge and your IPTV provider are separate subscriptions.","يُتحقق من التأكيد تلقائيًا أثناء اتصال Edge بالإنترنت. الاشتراكات الجديدة لا تحتاج رمز تفعيل. اشتراك Edge منفصل عن اشتراك مزود IPTV."));
        panel.Children.Add(SettingsDisclosure("subscription-help", "info", A("How subscription activation works", "كيف يتم تفعيل الاشتراك؟"),
            A("Automatic activation and common details", "التفعيل التلقائي والتفاصيل الشائعة"), help, false));
    }

    /// <summary>
    /// Shows the cached snapshot in a loading state immediately, then starts a fresh load.
    /// Incrementing referralLoadGeneration first makes any earlier load still in flight discard its
    /// result.
    /// </summary>
    private void RenderReferralCenter(StackPanel panel){
        panel.Children.Add(SettingsPageHeader(
            A("Invitations & rewards", "الدعوات والمكافآت"),
            A("Share your link. Follow subscriptions and request your rewards.", "شارك رابطك، وتابع الاشتراكات واطلب صرف مكافآتك.")));
        var body=new StackPanel { Tag="referral-content" };
        panel.Children.Add(body);
        var generation=++referralLoadGeneration;
        RenderReferralBody(body, referralSnapshot, null, true);
        LoadReferralBody(body, generation);
    }

    /// <summary>
    /// This is async void, so it cannot be awaited and handles all its own exceptions. A result is
    /// applied only if no newer load started meanwhile. For example, if generation 3 returns after
    /// generation 4 began, it returns without touching the page.
    /// </summary>
    private async void LoadReferralBody(StackPanel body, int generation){
        try {
            var response=await license.GetReferralRewards();
            if(generation!=referralLoadGeneration) return;
            // Only a successful load replaces the snapshot and the update time. On failure the
            // last good snapshot is redrawn together with the error code, with the "remote_error:"
            // prefix removed.
            referralSnapshot=response;
            referralUpdated=DateTime.Now;
            RenderReferralBody(body, referralSnapshot, null, false);
        } catch(Exception ex) {
            if(generation!=referralLoadGeneration) return;
            RenderReferralBody(body, referralSnapshot, ex.Message.Replace("remote_error:",""), false);
        }
    }

    /// <summary>
    /// Maps server error codes to user text. Any unrecognised code, including plain network
    /// failures, falls back to the connection message.
    /// </summary>
    private string ReferralError(string code){
        if(code=="paid_subscription_required") return A("Invitations become available after your paid Edge subscription is activated.", "تتاح الدعوات بعد تفعيل اشتراك Edge المدفوع.");
        if(code=="insufficient_balance") return A("There is no available reward balance to request right now. Refresh your balance first.", "لا يوجد رصيد مكافآت متاح للصرف حاليًا. حدّث الرصيد أولًا.");
        if(code=="invalid_message") return A("Write a message of 3 to 1,000 characters.", "اكتب رسالة من 3 إلى 1000 حرف.");
        return A("Could not reach the rewards service. Check your connection and retry.", "تعذر الاتصال بخدمة المكافآت. راجع اتصالك وحاول مجددًا.");
    }

    /// <summary>
    /// Puts the large value at index 1, after the first child that SettingsWords creates, so the
    /// number sits between the label and the hint.
    /// </summary>
    private Border RewardMetric(string label,string value,string hint){
        var stack=SettingsWords(label,hint,12);
        var number=SettingsText(value,25,"#EEF2F8"); number.FontWeight=FontWeights.SemiBold; number.Foreground=Brush("#72C9B4"); number.Margin=new Thickness(0,8,0,0);
        stack.Children.Insert(1,number);
        var card=SettingsCard(stack,false); card.Padding=new Thickness(18); return card;
    }

    /// <summary>
    /// Clears and rebuilds the whole body on every call, whether it is loading, loaded or failed.
    /// State therefore lives in the fields and drafts, not in the controls.
    /// </summary>
    private void RenderReferralBody(StackPanel body,ReferralRewards r,string error,bool loading){
        body.Children.Clear();
        var toolbar=new DockPanel{ Margin=new Thickness(0,0,0,16) };
        // Refresh takes a new generation, redraws in the loading state, waits 300 ms and then
        // loads with that generation. A later refresh or page render therefore supersedes this
        // one.
        var refresh=WizardButton(A("Refresh", "تحديث"), async ()=>{
            var start=++referralLoadGeneration; RenderReferralBody(body,referralSnapshot,null,true); await Task.Delay(300); LoadReferralBody(body,start);
        },false);
        refresh.Tag="refresh-referrals"; refresh.IsEnabled=!loading; refresh.Margin=new Thickness(12,0,0,0); DockPanel.SetDock(refresh,Dock.Right); toolbar.Children.Add(refresh);
        // The status line shows, in order of priority, the loading text, the mapped error, or the
        // last update time in the current culture's short time format. When an error occurs but a
        // snapshot exists, it adds that older data is shown.
        var timestamp=loading?A("Updating your rewards…","جارٍ تحديث مكافآتك…"):error!=null?ReferralError(error):A("Updated at ","آخر تحديث ")+referralUpdated.ToString("t");
        if(error!=null && r!=null) timestamp+=A(" Showing the last successful update."," تُعرض بيانات آخر تحديث ناجح.");
        toolbar.Children.Add(SettingsText(timestamp,12,error==null?"#A0ADBF":"#FFB38A"));
        body.Children.Add(toolbar);
        // Without any snapshot there are no metrics or link to show. The explanatory card appears
        // only once loading has finished, so a loading view shows just the toolbar.
        if(r==null){
            if(!loading) {
                var intro=SettingsWords(A("Your rewards, in one place","مكافآتك في مكان واحد"),A("After activation, share your personal link. Eligible rewards are added when a friend's first payment is confirmed.","بعد التفعيل، شارك رابطك الشخصي. تُضاف المكافآت المستحقة عند تأكيد أول دفعة لصديقك."),17);
                body.Children.Add(SettingsCard(intro,false));
            }
            return;
        }
        // Null subscriber counts are shown as a dash rather than zero, so missing data is not
        // confused with none.
        var metrics=SettingsColumns(new FrameworkElement[]{
            RewardMetric(A("Available balance","الرصيد المتاح"),Money(r.balance),A("Confirmed rewards, less payouts","مكافآت مؤكدة بعد خصم المصروف")),
            RewardMetric(A("Subscribed from your link","اشتركوا من دعوتك"),r.subscribers!=null?r.subscribers.ToString():"—",A("Confirmed paid subscriptions","اشتراكات مدفوعة مؤكدة")),
            RewardMetric(A("Awaiting confirmation","بانتظار التأكيد"),r.pending_subscribers!=null?r.pending_subscribers.ToString():"—",A("Submitted requests under review","طلبات مرسلة قيد المراجعة"))
        });
        body.Children.Add(metrics);
        var linkCard=SettingsWords(A("Your invitation link","رابط دعوتك"),A("Send it to your friend before they subscribe. Opening the link alone does not earn a reward.","أرسل الرابط لصديقك قبل الاشتراك. فتح الرابط وحده لا يحتسب مكافأة."),17);
        // The referral code is URL-escaped so that any reserved characters cannot break the query
        // string.
        var link="https://invite.example/?ref="+Uri.EscapeDataString(r.referral_code);
        // The box is forced left-to-right so the link reads correctly in the Arabic layout.
        var linkBox=new TextBox{ Tag="referral-link", Text=link, IsReadOnly=true, FlowDirection=FlowDirection.LeftToRight, Margin=new Thickness(0,14,0,8),
            TextWrapping=TextWrapping.Wrap, MinHeight=40 };
        AutomationProperties.SetName(linkBox,A("Invitation link","رابط الدعوة"));
        linkCard.Children.Add(linkBox);
        var shareFeedback=SettingsText("",12,"#72C9B4");
        var actions=new WrapPanel();
        // Both copy buttons share this helper, which sets the clipboard and shows the confirmation
        // under the link.
        Func<string,string,Task> copy=(text,notice)=>{ Clipboard.SetText(text); shareFeedback.Text=notice; return Task.FromResult(0); };
        actions.Children.Add(WizardButton(A("Copy link","نسخ الرابط"),()=>copy(link,A("Link copied.","تم نسخ الرابط.")),true));
        var message=A("People usually install and register during their trial. IPTV content still requires their own access and we may be unable to attribute a reward.","غالبًا يُسجِّل الأشخاص الجدد خلال التجربة، ورصيد محتوى IPTV يتطلب اشتراكًا مستقلًا وقد يتعذر اعتماد مكافأة.")+"\n\n"+A("Watch movies, series and TV together on one screen with Edge Player.","شاهد الأفلام والمسلسلات والتلفزيون معًا على شاشة واحدة عبر Edge Player.")+"\n"+link;
        actions.Children.Add(WizardButton(A("Copy invitation message","نسخ رسالة الدعوة"),()=>copy(message,A("Invitation message copied.","تم نسخ رسالة الدعوة.")),false));
        linkCard.Children.Add(actions);
        shareFeedback.Margin=new Thickness(0,8,0,0);
        linkCard.Children.Add(shareFeedback);
        body.Children.Add(SettingsCard(linkCard,false));

        var request=new StackPanel();
        request.Children.Add(SettingsHeading("heart",A("Request your reward","طلب صرف المكافأة"),A("We review your request and contact you to arrange payment.","نراجع طلبك ونتواصل معك لترتيب إرسال المكافأة.")));
        // Only a pending payout request counts as open. Any other status is shown as paid if it is
        // "paid", and as closed otherwise.
        var payoutRequest=r.payout_request; var open=payoutRequest!=null && payoutRequest.status=="pending";
        if(payoutRequest!=null){
            Note(request,(open?A("Request under review · ","طلب قيد المراجعة · "):payoutRequest.status=="paid"?A("Last request paid · ","تم صرف آخر طلب · "):A("Last request closed · ","أُغلق آخر طلب · "))+LocalDate(payoutRequest.created));
            DetailLine(request,A("Requested amount","المبلغ المطلوب"),Money(payoutRequest.amount),false);
            if(payoutRequest.paid_amount>0) DetailLine(request,A("Paid toward this request","المصروف من هذا الطلب"),Money(payoutRequest.paid_amount),false);
            if(!string.IsNullOrEmpty(payoutRequest.closed_note)) Note(request,payoutRequest.closed_note);
        }
        // A new payout request form is offered only when no request is open and the confirmed
        // balance is above zero.
        if(open){
            Note(request,A("Your message has been received. There is no need to send the same request again.","تم استلام رسالتك. لا تحتاج لإرسال نفس الطلب مرة أخرى."));
        } else if(r.balance<=0) {
            Note(request,A("A payout request becomes available when you have a positive confirmed balance.","يتاح طلب الصرف عندما يكون لديك رصيد مؤكد أكبر من صفر."));
        } else {
            // The default message is inserted only when the draft is empty, so user edits survive
            // the frequent redraws.
            if(string.IsNullOrEmpty(rewardMessageDraft)) rewardMessageDraft=A("Please send my available referral rewards. Contact me using my registered details to arrange the payment.","أرغب في استلام رصيد مكافآت دعواتي المتاح. يرجى التواصل معي على البيانات المسجلة لترتيب إرسال المكافأة.");
            var field=FormField(request,A("Message to the team","رسالة للإدارة"),rewardMessageDraft,1000); field.Tag="reward-message";
            field.AcceptsReturn=true; field.Height=90; field.TextWrapping=TextWrapping.Wrap; field.VerticalContentAlignment=VerticalAlignment.Top;
            var submitFeedback=SettingsText("",12,"#72C9B4");
            Button sendButton=null;
            Func<Task> send = async()=>{
                var text=field.Text.Trim(); submitFeedback.Text="";
                if(text.Length<3 || text.Length>1000){ submitFeedback.Text=A("Write a message of 3 to 1,000 characters.","اكتب رسالة من 3 إلى 1000 حرف."); return; }
                SetBusy(true); sendButton.IsEnabled=false;
                try {
                    // SubmitReferralPayout redraws the body with the new payout request and reports its own failures
                    // under the field, where the button is enabled again.
                    await SubmitReferralPayout(r,body,field,submitFeedback); sendButton.IsEnabled=true;
                } catch(Exception ex) { submitFeedback.Text=ReferralError(ex.Message.Replace("remote_error:","")); sendButton.IsEnabled=true; }
                finally { SetBusy(false); }
            };
            sendButton=WizardButton(A("Send payout request","إرسال طلب صرف المكافأة"),send,true); sendButton.Tag="send-reward-request";
            // At first the button also requires that loading has finished and no error occurred.
            // Later edits to the text re-enable it based only on the text length.
            sendButton.IsEnabled=!loading && error==null && field.Text.Trim().Length>=3;
            sendButton.HorizontalAlignment=HorizontalAlignment.Left;
            field.TextChanged += (s,a)=>sendButton.IsEnabled=field.Text.Trim().Length>=3;
            request.Children.Add(sendButton);
            submitFeedback.Margin=new Thickness(0,8,0,0); request.Children.Add(submitFeedback);
        }
        body.Children.Add(SettingsCard(request,false));

        var details=new StackPanel();
        Note(details,A("A reward is earned on an eligible friend's first paid subscription after payment confirmation. Renewals and self-referrals do not earn rewards. Cancelled payments can reverse their reward. Payments are arranged manually after review.","تُحتسب المكافأة على أول اشتراك مدفوع مؤهل للصديق بعد تأكيد الدفع. التجديدات ودعوة نفسك لا تولّد مكافأة. إلغاء دفعة قد يلغي مكافأتها. تُرسل المكافآت يدويًا بعد المراجعة."));
        // Lists each plan's reward rate, then earned and paid totals when the server supplies
        // them.
        if(r.rates!=null) foreach(var rate in r.rates) DetailLine(details,PlanName(rate.plan),Money(rate.amount),false);
        if(r.earned!=null) DetailLine(details,A("Earned after adjustments","المكتسب بعد التسويات"),Money(r.earned.Value),false);
        if(r.paid!=null) DetailLine(details,A("Already paid","تم صرفه"),Money(r.paid.Value),false);
        body.Children.Add(SettingsDisclosure("reward-rules","info",A("How rewards are calculated","كيف تُحتسب المكافآت؟"),A("Reward amounts, eligibility and payment details","قيمة المكافآت وشروط الاستحقاق وتفاصيل الصرف"),details,false));
    }

    /// <summary>
    /// Builds the intro artwork on a fixed 1000×500 canvas that a Viewbox scales to fit. The canvas
    /// is left-to-right so the artwork is not mirrored in the Arabic layout.
    /// </summary>
    private void ShowStartup(){
        var art=new Canvas{Width=1000,Height=500,FlowDirection=FlowDirection.LeftToRight};
        // The brush is frozen because it is shared by the word, badge and ripple, and frozen
        // brushes skip change tracking.
        var ink=Brush("#008664"); ink.Freeze();
        startupWord=new HandwrittenWord(ink);
        art.Children.Add(startupWord);
        // Scaling around (35,35) keeps the 70×70 badge growing from its center. The 64 px circle
        // with a 3 px margin is centered in that same box.
        startupBadgeScale=new ScaleTransform(StartupBadgeStartScale,StartupBadgeStartScale,35,35);
        startupBadge=new Canvas{Width=70,Height=70,Opacity=0,RenderTransform=startupBadgeScale};
        startupBadge.Children.Add(new Ellipse{Width=64,Height=64,Stroke=ink,StrokeThickness=5.6,Margin=new Thickness(3)});
        startupBadge.Children.Add(new System.Windows.Shapes.Path{Data=System.Windows.Media.Geometry.Parse("M24,19 L53,35 L24,51 Z"),Fill=ink,Stroke=ink,StrokeThickness=2,StrokeLineJoin=PenLineJoin.Round});
        Canvas.SetLeft(startupBadge,797); Canvas.SetTop(startupBadge,137);
        art.Children.Add(startupBadge);
        // The ripple has the badge's size and position so it expands from the badge center. It is
        // not hit-testable, so it never blocks clicks.
        startupRipple=new Ellipse{Width=70,Height=70,Stroke=ink,StrokeThickness=2,Opacity=0,IsHitTestVisible=false};
        Canvas.SetLeft(startupRipple,797); Canvas.SetTop(startupRipple,137);
        art.Children.Add(startupRipple);
        var content=new StackPanel{VerticalAlignment=VerticalAlignment.Center,HorizontalAlignment=HorizontalAlignment.Center};
        content.Children.Add(new Viewbox{Width=740,MaxWidth=760,Stretch=Stretch.Uniform,Child=art});
        C<ContentControl>("Startup").Content=new Border{Background=Brush("#0D1118"),Child=content};
        // Z-index 200 keeps the intro above the other root children until FinishStartup removes
        // it.
        Panel.SetZIndex(C<ContentControl>("Startup"),200);
        // The click sound is loaded up front so playback does not stall the animation. If anything
        // fails, startupClick stays null and the intro runs silently.
        try { startupClick=new System.Media.SoundPlayer(CreateStartupClick()); startupClick.Load(); } catch { startupClick=null; }
    }

    private void StartStartupAnimation(){
        // Prevents a second subscription to per-frame rendering, and does nothing once the intro
        // has finished or been cancelled.
        if(startupRendering!=null || startupIntro.Task.IsCompleted) return;
        TimeSpan? previousFrame=null;
        startupRendering=(sender,args)=>{
            var frame=((System.Windows.Media.RenderingEventArgs)args).RenderingTime;
            // Rendering can fire more than once for the same frame time. Those repeats are skipped
            // so time is not counted twice.
            if(previousFrame!=null && previousFrame.Value==frame) return;
            // The first frame contributes zero time. The previous frame time is updated before the
            // visibility check, so time spent hidden or minimized is not added when the window
            // comes back.
            var delta=previousFrame==null?0:(frame-previousFrame.Value).TotalSeconds; previousFrame=frame;
            if(!Window.IsVisible || Window.WindowState==WindowState.Minimized) return;
            AdvanceStartup(delta);
        };
        System.Windows.Media.CompositionTarget.Rendering+=startupRendering;
    }

    private void AdvanceStartup(double delta){
        // Each step is limited to 40 ms, so a stalled frame slows the intro down instead of making
        // it jump ahead.
        startupSeconds+=Math.Max(0,Math.Min(.04,delta));
        var elapsed=startupSeconds;
        var total=startupDuration;
        var drawT=Math.Min(1,elapsed/total);
        // This easing maps 0–1 onto 0–0.92, with quadratic ends and a linear middle that meet
        // smoothly. For example, drawT=.08 gives .04, drawT=.5 gives .46, and drawT=1 gives .92.
        // The next line divides by .92 so the word is fully drawn at the end.
        var eased=drawT<.08 ? drawT*drawT/.16 : drawT>.92 ? .92-((1-drawT)*(1-drawT)/.16) : drawT-.04;
        startupWord.Draw(eased/.92*startupWord.Length);
        // After the word finishes, the badge fades in over 0.22 s. Its scale rises by 0.2 from the
        // start scale with an ease-out cubic curve.
        var badgeT=Math.Max(0,Math.Min(1,(elapsed-total)/.22));
        startupBadge.Opacity=badgeT;
        var scale=StartupBadgeStartScale+.2*(1-Math.Pow(1-badgeT,3));
        // Between total+0.28 s and total+0.54 s, the pulse replaces the scale with a sine dip that
        // reaches 0.86 at its midpoint. Once it ends, the scale goes back to the fully grown
        // value.
        var pulse=(elapsed-total-.28)/.26;
        if(pulse>=0 && pulse<=1) scale=1-.14*Math.Sin(Math.PI*pulse);
        startupBadgeScale.ScaleX=startupBadgeScale.ScaleY=scale;
        // The click plays once, at 40% of the pulse (about total+0.38 s). It is skipped when the
        // player is muted, the volume is zero, or no sound loaded.
        if(pulse>=.4 && !startupClicked){
            startupClicked=true;
            try { if(!muted && saved.Volume>0 && startupClick!=null) startupClick.Play(); } catch { }
        }
        // From total+0.4 s to total+0.76 s, the ripple fades from 0.38 opacity to 0 while growing
        // to 1.55 times its size around its center.
        var ripple=(elapsed-total-.4)/.36;
        if(ripple>=0 && ripple<=1){
            startupRipple.Opacity=.38*(1-ripple);
            startupRipple.RenderTransform=new ScaleTransform(1+ripple*.55,1+ripple*.55,35,35);
        } else startupRipple.Opacity=0;
        // At total+1.8 s the intro stops rendering and reports true, which lets FinishStartup
        // proceed.
        if(elapsed>=total+1.8) { StopStartupRendering(); startupIntro.TrySetResult(true); }
    }

    private void StopStartupRendering(){
        if(startupRendering!=null) { System.Windows.Media.CompositionTarget.Rendering-=startupRendering; startupRendering=null; }
    }

    /// <summary>
    /// Builds in memory a 16-bit mono PCM WAV file at 22,050 Hz. The 990 samples give 1,980 data
    /// bytes, and the RIFF size is 36 + 1980 = 2016.
    /// </summary>
    private static Stream CreateStartupClick(){
        var memory=new MemoryStream(); var writer=new BinaryWriter(memory);
        writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(2016); writer.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); writer.Write(16);
        writer.Write((short)1); writer.Write((short)1); writer.Write(22050); writer.Write(44100); writer.Write((short)2); writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(1980);
        // The fixed seed makes the noise, and so the click, identical every run.
        var random=new Random(24);
        for(int i=0;i<990;i++){
            var time=i/22050.0;
            // The envelope rises to full level within about 0.56 ms and then decays exponentially.
            // Over the roughly 45 ms clip, a 1,250 Hz tone is mixed with noise.
            var envelope=Math.Exp(-time*150)*Math.Min(1,time*1800);
            var sample=(Math.Sin(time*2*Math.PI*1250)*.55 + (random.NextDouble()*2-1)*.45) * envelope;
            // The tone and noise weights add up to at most 1, so samples stay within ±3600 and fit
            // in a short.
            writer.Write((short)(sample*3600));
        }
        writer.Flush(); memory.Position=0; return memory;
    }

    /// <summary>
    /// Completes startupIntro with false so that FinishStartup, if it is waiting, continues. It
    /// also stops and releases the click sound.
    /// </summary>
    private void CancelStartupAnimation(){
        StopStartupRendering();
        startupIntro.TrySetResult(false);
        if(startupClick!=null) { startupClick.Stop(); startupClick.Dispose(); startupClick=null; }
    }

    /// <summary>
    /// Returns about 800 ms after the intro completes. The 350 ms fade's completion handler removes
    /// the intro from Root and releases the sound 25 ms later.
    /// </summary>
    private async Task FinishStartup(){
        await startupIntro.Task;
        StopStartupRendering();
        var intro=C<ContentControl>("Startup");
        var fade=new DoubleAnimation(1,.0,new Duration(TimeSpan.FromMilliseconds(350)));
        fade.Completed+=async (s,a)=> {
            await Task.Delay(25);
            C<Canvas>("Root").Children.Remove(intro);
            if(startupClick!=null) { startupClick.Dispose(); startupClick=null; }
        };
        intro.BeginAnimation(UIElement.OpacityProperty,fade);
        await Task.Delay(800);
    }

    private void RefreshDarkTitleBar(object sender, EventArgs e){
        ApplyDarkTitleBar(Window);
    }

    /// <summary>
    /// Collapses the action loading indicator whenever the window becomes disabled.
    /// </summary>
    private void HideActionLoadingWhenDisabled(object sender, DependencyPropertyChangedEventArgs e){
        if(!Window.IsEnabled && actionLoading!=null) actionLoading.Visibility=Visibility.Collapsed;
    }

    private Task ShowLive(){ return Navigate("live"); }

    private Task ShowMovies(){ return Navigate("movie"); }

    private Task ShowSeries(){ return Navigate("series"); }

    private Task ShowFavorites(){ return Navigate("favorites"); }

    private Task ShowRecent(){ return Navigate("recent"); }

    private Task ShowCatchup(){ return Navigate("catchup"); }

    private void UpdateServerHint(object sender, TextChangedEventArgs e){
        UpdateServerHint();
    }

    /// <summary>
    /// Only the Return key starts sign-in, and it goes through Run.
    /// </summary>
    private void ConnectOnEnter(object sender, KeyEventArgs e){
        if(e.Key==Key.Return) Run(SignIn);
    }
}
}
