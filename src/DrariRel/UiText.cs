/*
 * Translates English interface text into Arabic when Arabic is the chosen language, and otherwise
 * returns the text exactly as passed. The English sentence itself is the lookup key, so callers
 * pass the exact English string and get back either that string or its Arabic entry from a fixed
 * table. One process-wide language setting, limited to English or Arabic, controls every lookup,
 * so changing it affects all later calls. A second public table maps short label keys to English
 * source text that goes through the same lookup. A separate path rebuilds the one server error
 * that carries an HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrariRel
{
    public static class UiText
    {
        /// <summary>
        /// Holds either "en" or "ar": the static constructor sets "en" and SetLanguage is the only
        /// writer. Because it is static, one setting serves the whole process, and text already
        /// fetched with Get keeps the language it was fetched in; only later calls see a change.
        /// </summary>
        public static string Language { get; private set; }
        /// <summary>
        /// Uses the ordinal, case-sensitive string equality operator and is recomputed on every
        /// read, so there is no cached flag to keep in step with Language.
        /// </summary>
        public static bool IsArabic { get { return Language == "ar"; } }
        /// <summary>
        /// Keyed by the exact English text that callers pass to Get, with the Arabic text as the
        /// value. Lookup uses the default ordinal, case-sensitive comparison, so a key must match
        /// character for character, including the ellipsis character, symbols, embedded "\n" breaks
        /// and any leading or trailing spaces. Entries such as " categories" or "Back to " are
        /// fragments that callers translate one at a time and join with other text. With the
        /// indexer form of the initializer, a repeated key would silently keep only its last value
        /// instead of throwing.
        /// </summary>
        static readonly Dictionary<string, string> Arabic = new Dictionary<string, string>() {
["The download index could not be read. Your video files have not been deleted."] = "تعذر قراءة قائمة التنزيلات. لم يتم حذف ملفات الفيديو.",
["Connect to the internet and refresh offline access in Downloads. Your files are still saved."] = "اتصل بالإنترنت وحدّث تصريح الدون اتصال من التنزيلات. ملفاتك ما زالت محفوظة.",
["Your content provider subscription expired. Renew it and reconnect."] = "انتهى اشتراك مزود المحتوى. جدده وأعد الاتصال.",
["Choose a movie or episode to download. Live channels cannot be downloaded."] = "اختر فيلمًا أو حلقة للتنزيل. قنوات البث المباشر غير قابلة للتنزيل.",
["Refresh your subscription before downloading."] = "حدّث الاشتراك قبل التحميل.",
["Sign out"] = "تسجيل الخروج",
["Keep me signed in on this device"] = "إبقائي مسجل الدخول على هذا الجهاز",
["Open video"] = "فتح فيديو",
["Loading…"] = "جارٍ التحميل…",
["Watched"] = "تمت المشاهدة",
["In progress"] = "قيد المشاهدة",
["Your screen.\nYour simplicity."] = "شاشتك.\nبكل بساطة.",
["Live TV, movies and series.\nOne calm place to watch."] = "قنوات وأفلام ومسلسلات.\nكل ما تحب مشاهدته في مكان واحد.",
["MADE FOR A BETTER WATCHING EXPERIENCE"] = "لتجربة مشاهدة أفضل",
["Welcome to Edge"] = "مرحبًا بك في Edge",
["Connect your existing IPTV subscription."] = "أضف بيانات اشتراك IPTV الخاص بك.",
["Playlist name"] = "اسم القائمة",
["My library"] = "مكتبتي",
["Server URL"] = "رابط الخادم",
["Example: https://your-provider.com:8080"] = "مثال: https://your-provider.com:8080",
["Include http:// or https:// and the port, if provided."] = "أضف http:// أو https:// ورقم المنفذ إن وُجد.",
["HTTP sends credentials unencrypted. Use HTTPS if your provider supports it."] = "يرسل HTTP بيانات الدخول دون تشفير. استخدم HTTPS إذا كان مزود الخدمة يدعمه.",
["Username"] = "اسم المستخدم",
["Password"] = "كلمة المرور",
["Remember securely on this Windows account"] = "حفظ بيانات الدخول بأمان على حساب ويندوز هذا",
["Sign in"] = "دخول",
["Your credentials go directly to your provider."] = "تُرسل بيانات الدخول مباشرة إلى مزود الخدمة.",
["Open a local video"] = "فتح فيديو من الجهاز",
["＋   Open video"] = "＋   فتح فيديو",
["⚙   Settings"] = "⚙   الإعدادات",
["Local library"] = "المكتبة المحلية",
["No subscription connected"] = "لا يوجد اشتراك متصل",
["Switch account"] = "تبديل الحساب",
["LIBRARY"] = "المكتبة",
["◉   Channels"] = "◉   القنوات",
["▷   Movies"] = "▷   الأفلام",
["▤   Series"] = "▤   المسلسلات",
["YOUR SPACE"] = "مساحتك",
["♡   Favorites"] = "♡   المفضلة",
["◷   Recently watched"] = "◷   سجل المشاهدة",
["MORE WAYS TO WATCH"] = "المزيد للمشاهدة",
["↶   Catch up"] = "↶   البرامج السابقة",
["⊞   Multiview"] = "⊞   عرض متعدد",
["Language"] = "اللغة",
["LANGUAGE"] = "اللغة",
["Choose your interface language."] = "اختر لغة واجهة التطبيق.",
["Language preference could not be saved."] = "تعذر حفظ اختيار اللغة.",
["Channels"] = "القنوات",
["Home"] = "الرئيسية",
["Movies"] = "الأفلام",
["Series"] = "المسلسلات",
["Favorites"] = "المفضلة",
["Recently watched"] = "سجل المشاهدة",
["Catch up"] = "البرامج السابقة",
["Everything you love, in one place."] = "كل ما تفضله في مكان واحد.",
["Pick up where you left off."] = "تابع المشاهدة من حيث توقفت.",
["Choose a category to explore."] = "اختر تصنيفًا لتصفح محتواه.",
["Choose a category."] = "اختر تصنيفًا.",
["Connect your subscription to browse categories, or open a local video."] = "أضف اشتراكك لتصفح التصنيفات، أو افتح فيديو من جهازك.",
["All channels"] = "كل القنوات",
["All movies"] = "كل الأفلام",
["All series"] = "كل المسلسلات",
["Connect your subscription to open this title."] = "أضف اشتراكك لفتح هذا المحتوى.",
["Seasons and episodes"] = "المواسم والحلقات",
["Available catch-up programs"] = "البرامج السابقة المتاحة",
["Back to "] = "العودة إلى ",
["Refresh library"] = "تحديث المكتبة",
["Search categories…"] = "ابحث في التصنيفات…",
["Search titles…"] = "ابحث في المحتوى…",
["Search categories"] = "البحث في التصنيفات",
["Search titles"] = "البحث في المحتوى",
["Grid view"] = "عرض شبكي",
["List view"] = "عرض قائمة",
["Previous page"] = "الصفحة السابقة",
["Next page"] = "الصفحة التالية",
[" categories"] = " تصنيف",
[" titles"] = " عنوان",
["Loading your library…"] = "جارٍ تحميل المكتبة…",
["No matches. Try a different search."] = "لا توجد نتائج. جرّب كلمات بحث أخرى.",
["Your provider has no archived channels in this category."] = "لا يوفر مزود الخدمة برامج سابقة لقنوات هذا التصنيف.",
["Nothing here yet."] = "لا يوجد محتوى هنا بعد.",
["Click a title to "] = "اضغط على عنوان ",
["browse episodes."] = "لعرض الحلقات.",
["browse catch-up programs."] = "لعرض البرامج السابقة.",
["watch."] = "للمشاهدة.",
["No artwork"] = "لا توجد صورة",
["Favorite: "] = "إضافة إلى المفضلة: ",
["Remove favorite: "] = "إزالة من المفضلة: ",
["LIVE"] = "مباشر",
["MOVIE"] = "فيلم",
["SERIES"] = "مسلسل",
["EPISODE"] = "حلقة",
["VIDEO"] = "فيديو",
["LOCAL"] = "محلي",
["ARCHIVE"] = "برنامج سابق",
["Season {0} · Episode {1}"] = "الموسم {0} · الحلقة {1}",
["Saved sign-in could not be read. Please enter your details again."] = "تعذر قراءة بيانات الدخول المحفوظة. أدخل بياناتك من جديد.",
["Enter a playlist name, username and password."] = "أدخل اسم القائمة واسم المستخدم وكلمة المرور.",
["Connecting securely to your provider…"] = "جارٍ الاتصال الآمن بمزود الخدمة…",
["Connecting to your provider…"] = "جارٍ الاتصال بمزود الخدمة…",
["Connected, but Windows could not update the saved sign-in."] = "تم الاتصال، لكن تعذر تحديث بيانات الدخول المحفوظة.",
["Expires "] = "ينتهي في ",
["Playback is available, but watch history could not be saved on this device."] = "المشاهدة متاحة، لكن تعذر حفظ سجل المشاهدة على هذا الجهاز.",
["Open a video"] = "فتح فيديو",
["Media files"] = "ملفات الوسائط",
["All files"] = "كل الملفات",
["Subtitle files"] = "ملفات الترجمة",
["LOCAL FILE"] = "ملف محلي",
["Back to library"] = "العودة إلى المكتبة",
["Toggle favorite"] = "تغيير حالة المفضلة",
["Remove from favorites"] = "إزالة من المفضلة",
["Add to favorites"] = "إضافة إلى المفضلة",
["LIVE TV"] = "البث المباشر",
["CATCH UP"] = "برنامج سابق",
["NOW PLAYING"] = "قيد التشغيل",
["Seek"] = "الانتقال إلى توقيت",
["Playback position"] = "موضع التشغيل",
["Audio and subtitles"] = "الصوت والترجمة",
["Enter full screen (F)"] = "ملء الشاشة (F)",
["Pause (Space)"] = "إيقاف مؤقت (مسافة)",
["Stop playback"] = "إيقاف التشغيل",
["Back 10 seconds"] = "رجوع 10 ثوانٍ",
["Forward 10 seconds"] = "تقديم 10 ثوانٍ",
["Mute (M)"] = "كتم الصوت (M)",
["Unmute (M)"] = "إلغاء الكتم (M)",
["Volume"] = "مستوى الصوت",
["Opening media…"] = "جارٍ فتح المحتوى…",
["This local file has moved or is no longer available."] = "تم نقل الملف المحلي أو لم يعد متاحًا.",
["Connect your subscription to play this title."] = "أضف اشتراكك لتشغيل هذا المحتوى.",
["This live stream does not support pausing."] = "هذا البث المباشر لا يدعم الإيقاف المؤقت.",
["Sound muted. Press M to unmute."] = "الصوت مكتوم. اضغط M لإلغاء الكتم.",
["Sound on."] = "الصوت يعمل.",
[" · Unavailable"] = " · غير متاح",
[" · Paused"] = " · متوقف مؤقتًا",
[" · Loading"] = " · جارٍ التحميل",
["Play"] = "تشغيل",
["Pause"] = "إيقاف مؤقت",
["Choose a channel"] = "اختر قناة",
["Play (Space)"] = "تشغيل (مسافة)",
["This stream could not be played. Check the provider, format and connection limit, then press Play to retry."] = "تعذر تشغيل البث. تحقق من مزود الخدمة والصيغة وحد الاتصالات، ثم اضغط تشغيل للمحاولة مجددًا.",
["Connecting / buffering…"] = "جارٍ الاتصال / التخزين المؤقت…",
["Paused."] = "متوقف مؤقتًا.",
["Playback finished."] = "انتهى التشغيل.",
["Stopped. Press Play to start again."] = "توقف التشغيل. اضغط تشغيل للبدء من جديد.",
["Live broadcast · seeking is not available for this stream."] = "بث مباشر · الانتقال بين التوقيتات غير متاح لهذا البث.",
["Playing · "] = "قيد التشغيل · ",
["ready to pause or seek"] = "يمكنك الإيقاف المؤقت أو الانتقال إلى توقيت",
["stream controls depend on your provider"] = "خيارات التحكم تعتمد على مزود الخدمة",
["Audio & subtitles"] = "الصوت والترجمة",
["Subtitles"] = "الترجمة",
["Audio track"] = "المسار الصوتي",
["No subtitle tracks available"] = "لا توجد مسارات ترجمة متاحة",
["No audio tracks available"] = "لا توجد مسارات صوتية متاحة",
["Select subtitles"] = "اختر الترجمة",
["Select audio track"] = "اختر المسار الصوتي",
["Load subtitle file…"] = "تحميل ملف ترجمة…",
["Off"] = "إيقاف",
["Loading channels…"] = "جارٍ تحميل القنوات…",
["Multiview"] = "عرض متعدد",
["More than one moment. One screen."] = "أكثر من مشاهدة على شاشة واحدة.",
["Stop all streams"] = "إيقاف كل الشاشات",
["Layout  "] = "التخطيط  ",
["2 screens"] = "شاشتان",
["4 screens"] = "أربع شاشات",
["Choose a channel from the list first."] = "اختر قناة من القائمة أولًا.",
["Your subscription allows "] = "يسمح اشتراكك بعدد ",
[" simultaneous connection(s). Stop another screen first."] = " من الاتصالات المتزامنة. أوقف شاشة أخرى أولًا.",
["Stop this stream"] = "إيقاف هذه الشاشة",
["Listen to this screen"] = "تشغيل صوت هذه الشاشة",
["Sound is playing from screen "] = "الصوت يعمل من الشاشة ",
["Screen "] = "شاشة ",
["Choose local files from your recent history."] = "اختر ملفات محلية من سجل المشاهدة.",
["Each playing screen uses one subscription connection. Only the selected screen plays sound."] = "تستخدم كل شاشة اتصالًا من الاشتراك. يعمل الصوت من الشاشة المحددة فقط.",
["Settings"] = "الإعدادات",
["Make yourself comfortable."] = "اضبط تجربة المشاهدة كما تحب.",
["ACCOUNT"] = "الحساب",
["Local playback"] = "تشغيل محلي",
[" · Active"] = " · نشط",
["EXPIRES"] = "تاريخ الانتهاء",
["CONNECTION LIMIT"] = "حد الاتصالات",
["Not supplied by provider"] = "غير محدد من مزود الخدمة",
["NETWORK BUFFER"] = "التخزين المؤقت للشبكة",
["A larger buffer may help on an unstable connection. Applies to the next stream."] = "قد يساعد التخزين المؤقت الأكبر مع الاتصال غير المستقر. يُطبق على التشغيل التالي.",
["Low latency · 0.5 sec"] = "تأخير منخفض · 0.5 ثانية",
["Balanced · 1.4 sec"] = "متوازن · 1.4 ثانية",
["Stable · 3 sec"] = "مستقر · 3 ثوانٍ",
["Extra buffer · 6 sec"] = "تخزين أكبر · 6 ثوانٍ",
["PICTURE SHAPE"] = "أبعاد الصورة",
["Automatic preserves the original video dimensions."] = "يحافظ الوضع التلقائي على أبعاد الفيديو الأصلية.",
["Automatic"] = "تلقائي",
["KEYBOARD"] = "اختصارات لوحة المفاتيح",
["Space: play/pause     Left / Right: seek 10 seconds\nF: full screen     M: mute     Esc: exit full screen / back"] = "مسافة: تشغيل / إيقاف مؤقت     السهمان: تقديم / رجوع 10 ثوانٍ\nF: ملء الشاشة     M: كتم الصوت     Esc: خروج / رجوع",
["PRIVACY"] = "الخصوصية",
["Saved sign-in, favorites and watch history are encrypted for this Windows account. No analytics. Credentials are sent directly to your provider."] = "تُشفّر بيانات الدخول والمفضلة وسجل المشاهدة لحساب ويندوز هذا. لا توجد تحليلات استخدام. تُرسل بيانات الدخول مباشرة إلى مزود الخدمة.",
["Forget saved sign-in"] = "حذف بيانات الدخول المحفوظة",
["Saved sign-in removed. Your current session remains connected."] = "حُذفت بيانات الدخول المحفوظة. الجلسة الحالية ما زالت متصلة.",
["Edge 2.6.2 · Powered by VideoLAN LibVLC 3.0.24\nIndependent IPTV player. Content and archive availability are supplied by your provider."] = "Edge 2.6.2 · يعمل بمحرك VideoLAN LibVLC 3.0.24\nمشغّل IPTV مستقل. يوفر مزود الخدمة المحتوى والبرامج السابقة.",
["Connect another playlist, or reconnect to your library."] = "أضف قائمة أخرى أو أعد الاتصال بمكتبتك.",
["Exit full screen (Esc)"] = "الخروج من ملء الشاشة (Esc)",
["Exit full screen (F / Esc)"] = "الخروج من ملء الشاشة (F / Esc)",
["Edge — Fullscreen"] = "Edge — ملء الشاشة",
["Previous episode"] = "الحلقة السابقة",
["Next episode"] = "الحلقة التالية",
["Episode finished"] = "انتهت الحلقة",
["Up next"] = "الحلقة التالية",
["Play next episode"] = "تشغيل الحلقة التالية",
["Not now"] = "ليس الآن",
["Replay episode"] = "إعادة الحلقة",
["This is the last available episode."] = "هذه آخر حلقة متاحة.",
["Loading episode list…"] = "جارٍ تحميل قائمة الحلقات…",
["Episode navigation is unavailable. You can still play this episode."] = "التنقل بين الحلقات غير متاح حاليًا. يمكنك مشاهدة هذه الحلقة.",
["The next episode will only start when you press Play."] = "لن تبدأ الحلقة التالية إلا عند الضغط على تشغيل.",
["Enter a complete server URL, such as https://example.com:8080, without credentials, query strings or fragments."] = "أدخل رابط الخادم كاملًا، مثل https://example.com:8080، دون بيانات دخول أو معاملات إضافية.",
["The server redirects this request. Use the final server address supplied by your provider."] = "الخادم يعيد توجيه الطلب. استخدم العنوان النهائي من مزود الخدمة.",
["Sign-in was refused. Check your details, subscription status and support for external players."] = "تم رفض تسجيل الدخول. تحقق من البيانات وحالة الاشتراك ودعم المشغلات الخارجية.",
["This provider list is too large. Try a smaller category."] = "هذه القائمة كبيرة جدًا. جرّب تصنيفًا أصغر.",
["The connection timed out. Check your network and server, then try again."] = "انتهت مهلة الاتصال. تحقق من الشبكة والخادم ثم حاول مجددًا.",
["The server could not be reached. Check the address, network connection and HTTPS certificate."] = "تعذر الوصول إلى الخادم. تحقق من العنوان والاتصال وشهادة HTTPS.",
["The connection was interrupted while loading data. Please try again."] = "انقطع الاتصال أثناء تحميل البيانات. حاول مجددًا.",
["The server response is not compatible with Xtream Codes. Check the server URL."] = "استجابة الخادم غير متوافقة مع Xtream Codes. تحقق من رابط الخادم.",
["The server response is not compatible with Xtream Codes."] = "استجابة الخادم غير متوافقة مع Xtream Codes.",
["The sign-in details are incorrect or the subscription is unavailable."] = "بيانات الدخول غير صحيحة أو الاشتراك غير متاح.",
["This subscription is not active. Contact your provider."] = "هذا الاشتراك غير نشط. تواصل مع مزود الخدمة.",
["The VLC runtime is missing. Extract the entire application folder from the ZIP."] = "ملفات محرك VLC غير موجودة. فك ضغط مجلد التطبيق كاملًا.",
["The video engine could not start."] = "تعذر بدء محرك الفيديو.",
["A video player could not be created."] = "تعذر إنشاء المشغّل.",
["This media could not be opened."] = "تعذر فتح هذا المحتوى.",
["Playback could not be started for this media."] = "تعذر بدء تشغيل هذا المحتوى.",
["This action could not be completed. Please try again. ("] = "تعذر إكمال الإجراء. حاول مجددًا. (",
["The server could not load the requested data (HTTP "] = "تعذر تحميل البيانات من الخادم (HTTP ",
["). Please try again."] = "). حاول مجددًا.",
["Not provided"] = "غير محدد",
["Unlimited"] = "غير محدود",
["Edge could not start. Extract the entire ZIP, then run Edge.exe from its folder. Windows 10/11 (64-bit) and .NET Framework 4.8 are required."] = "تعذر تشغيل Edge. فك ضغط الملف كاملًا ثم افتح Edge.exe من مجلده. يتطلب ويندوز 10 أو 11 بنواة 64 بت و.NET Framework 4.8.",
};
        /// <summary>
        /// Maps short label keys, L000 to L034, to English source text; the values are English, so
        /// a caller gets the displayed text by passing a value to Get. Each value here has a
        /// matching key in the Arabic table, so Get(Xaml["L017"]) yields "Sign in" in English mode
        /// and its Arabic entry in Arabic mode. Repeated values under different keys, as with L005
        /// and L007, are allowed. A repeated key would make Add throw during type initialization,
        /// and every later use of UiText would then fail.
        /// </summary>
        public static readonly Dictionary<string, string> Xaml = new Dictionary<string, string>()
        {
            { "L000", "Your screen.\nYour simplicity." },
            { "L001", "Live TV, movies and series.\nOne calm place to watch." },
            { "L002", "MADE FOR A BETTER WATCHING EXPERIENCE" },
            { "L003", "Welcome to Edge" },
            { "L004", "Connect your existing IPTV subscription." },
            { "L005", "Playlist name" },
            { "L006", "My library" },
            { "L007", "Playlist name" },
            { "L008", "Server URL" },
            { "L009", "Server URL" },
            { "L010", "Example: https://your-provider.com:8080" },
            { "L011", "Include http:// or https:// and the port, if provided." },
            { "L012", "Username" },
            { "L013", "Username" },
            { "L014", "Password" },
            { "L015", "Password" },
            { "L016", "Keep me signed in on this device" },
            { "L017", "Sign in" },
            { "L018", "Your credentials go directly to your provider." },
            { "L019", "Open a local video" },
            { "L020", "＋   Open video" },
            { "L021", "⚙   Settings" },
            { "L022", "Local library" },
            { "L023", "No subscription connected" },
            { "L024", "Sign out" },
            { "L025", "LIBRARY" },
            { "L026", "◉   Channels" },
            { "L027", "▷   Movies" },
            { "L028", "▤   Series" },
            { "L029", "YOUR SPACE" },
            { "L030", "♡   Favorites" },
            { "L031", "◷   Recently watched" },
            { "L032", "MORE WAYS TO WATCH" },
            { "L033", "↶   Catch up" },
            { "L034", "⊞   Multiview" },
        };

        /// <summary>
        /// Runs once, after both static tables are built and before UiText is first used, so
        /// Language starts as "en" and Get returns English until SetLanguage is called.
        /// </summary>
        static UiText() { Language = "en"; }
        /// <summary>
        /// Normalizes any input to one of two values: "ar" stays "ar", and everything else,
        /// including null, "AR" or "fr", becomes "en", because the comparison is ordinal and
        /// case-sensitive. This keeps IsArabic and every lookup limited to the two supported cases,
        /// matching how AppPreferences.Load normalizes the stored value.
        /// </summary>
        public static void SetLanguage(string value) { Language = value == "ar" ? "ar" : "en"; }
        /// <summary>
        /// Returns the Arabic entry only when Arabic is active and the exact English text is a key;
        /// otherwise the argument comes back unchanged, so unknown text, English mode and null all
        /// pass through. For example, Get("Sign out") gives the Arabic entry in Arabic mode and
        /// "Sign out" in English mode, while Get("sign out") stays "sign out" in both, because the
        /// key differs in case.
        /// </summary>
        public static string Get(string value)
        {
            string translated;
            // The null test runs before TryGetValue, which throws ArgumentNullException for a null
            // key; the short-circuit && also skips the lookup entirely in English mode.
            return IsArabic && value != null && Arabic.TryGetValue(value, out translated) ? translated : value;
        }
        /// <summary>
        /// Looks up the template first and then fills it, so a translated template must keep the
        /// same placeholders as its English key; the Arabic entry for "Season {0} · Episode {1}"
        /// keeps both. With arguments 2 and 5, English mode yields "Season 2 · Episode 5".
        /// InvariantCulture makes numeric and date arguments format the same whatever the machine's
        /// regional settings. string.Format throws FormatException when a placeholder has no
        /// matching argument, and ArgumentNullException for a null key, since Get passes null
        /// through.
        /// </summary>
        public static string Format(string key, params object[] args) { return string.Format(CultureInfo.InvariantCulture, Get(key), args); }
        /// <summary>
        /// Translates an error message that may carry a variable part. Exact matches are handled by
        /// Get. The message built around an HTTP status code can't be a key as written, so it is
        /// split into a fixed start, the code and a fixed end, and the two fixed pieces are
        /// translated separately. Other messages with embedded values are not split and come back
        /// in English.
        /// </summary>
        public static string Error(string message)
        {
            string localized = Get(message);
            // Returns early in English mode, or when Get found a translation. The != operator
            // compares contents, and every Arabic value differs from its key, so a change means a
            // hit. Only an untranslated message in Arabic mode goes on to the prefix check.
            if (!IsArabic || localized != message) return localized;
            // Both constants must equal keys in the Arabic table character for character,
            // including the trailing space in the prefix; otherwise Get returns them unchanged and
            // that piece stays English.
            const string prefix = "The server could not load the requested data (HTTP ";
            const string suffix = "). Please try again.";
            // Ordinal matching keeps the check independent of culture. Trace for "The server could
            // not load the requested data (HTTP 503). Please try again.": Substring after the
            // prefix leaves "503). Please try again.", Replace swaps the suffix for its Arabic
            // entry, and the Arabic prefix is put in front, giving the Arabic prefix, "503" and
            // the Arabic suffix. If the suffix is absent, the remainder stays as it was; if it
            // appears more than once, Replace changes every occurrence.
            if (message.StartsWith(prefix, StringComparison.Ordinal))
                return Get(prefix) + message.Substring(prefix.Length).Replace(suffix, Get(suffix));
            // A message that matched neither a key nor the HTTP prefix is returned in English
            // rather than dropped.
            return message;
        }
    }
}
