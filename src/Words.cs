/*
 * Words holds two tables of interface text keyed by short names, one English and one Arabic, and
 * returns the text for a key. Use sets the shared Arabic flag, and T reads that flag on every
 * call, so text built before Use runs is English, since the flag starts false. Text fetched
 * earlier keeps its language until it is fetched again. Lookup tries the chosen table, then
 * English, then gives back the key itself, and any arguments are filled into the {0}-style
 * placeholders.
 */
namespace DocSmith;

/// <summary>
/// The interface's own words, in either of its two languages: its menus and what it says, not
/// the documents it makes. A key with no Arabic words falls back to English, and an unknown key
/// to itself.
/// </summary>
internal static class Words
{
    /// <summary>Whether the interface is in Arabic: its own setting, else the computer's.</summary>
    public static bool Arabic { get; private set; }

    /// <summary>
    /// Only "ar" or an empty string can turn Arabic on. "ar" always does. An empty string follows
    /// Windows, so on an ar-SA interface culture the two-letter name is "ar" and Arabic becomes
    /// true. Any other value, such as "en" or "fr", gives English even on an Arabic Windows. The
    /// string must not be null, because its Length is read when it is not "ar".
    /// </summary>
    public static void Use(string saved) =>
        Arabic = saved == "ar" || (saved.Length == 0
            && System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar");

    /// <summary>
    /// Example: T("ok", "a.pdf") gives "✓ a.pdf". With no arguments the text is returned as it
    /// stands, so T("reading") keeps the literal "{0}". A text with more placeholders than
    /// arguments makes string.Format throw FormatException.
    /// </summary>
    public static string T(string key, params object[] args)
    {
        // The table is chosen on each call, so a later Use changes what every following call
        // returns.
        Dictionary<string, string> d = Arabic ? Ar : En;
        // If the chosen table lacks the key, the English text is used. A key found in neither
        // table comes back unchanged, so T("xyz") returns "xyz" rather than throwing.
        string s = d.TryGetValue(key, out string? v) ? v : En.TryGetValue(key, out string? e) ? e : key;
        // Invariant formatting writes numbers the same way in both languages. For example, the
        // page and character counts passed to "stats" come out as plain digits such as 1234,
        // whatever the computer's culture.
        return args.Length == 0 ? s : string.Format(System.Globalization.CultureInfo.InvariantCulture, s, args);
    }

    private static readonly Dictionary<string, string> En = new()
    {
        ["menu_file"] = "&File",
        ["menu_add"] = "&Add files…",
        ["menu_exit"] = "E&xit",
        ["menu_lang"] = "&Language",
        ["menu_help"] = "&Help",
        ["menu_about"] = "&About DocSmith",
        ["support"] = "Support VALNOVIK ♥",

        ["files"] = "PDFs and pictures to convert (or drop them here)",
        ["add"] = "Add files…",
        ["remove"] = "Remove",
        ["clear"] = "Clear",
        ["make"] = "Make",
        ["pptx"] = "PowerPoint (.pptx)",
        ["idml"] = "InDesign (.idml)",
        ["idml_tip"] = "InDesign's own .indd is a closed format only InDesign can write. IDML is " +
            "Adobe's open equivalent: File ▸ Open in InDesign and it is fully editable. It is " +
            "saved in a folder with its pictures.",
        ["arabic"] = "Arabic",
        ["lookalikes"] = "Normalise Persian look-alikes (ی to ي, ک to ك)\u200E",
        ["tatweel"] = "Remove kashida stretching (ـ)",
        ["ocr_ready"] = "Text recognition: Windows ({0})",
        ["ocr_no_ar"] = "Windows can't read Arabic text yet on this PC, so Arabic stays part of " +
            "the picture. Add Arabic in Windows Settings (Time & language ▸ Language & region), " +
            "then open DocSmith again.",
        ["ocr_missing"] = "Windows text recognition isn't available on this PC, so text can't be " +
            "made editable: pages come through as pictures only.",
        ["add_arabic"] = "Add Arabic…",
        ["save_next"] = "Saves next to each file",
        ["save_to"] = "Saves to {0}",
        ["choose"] = "Save to…",
        ["convert"] = "Convert",
        ["stop"] = "Stop",
        ["stopping"] = "Stopping…",
        ["show"] = "Show the files",

        ["intro"] = "Add PDFs or pictures, tick PowerPoint, InDesign or both, then Convert. " +
            "Each result keeps the file's name. Nothing is uploaded.",
        ["reading"] = "Reading {0}…",
        ["page"] = "   reading the text on page {0}…",
        ["build_pptx"] = "   building the PowerPoint file…",
        ["build_idml"] = "   building the InDesign file…",
        ["stats"] = "   {0} pages · {1} text blocks · {2} characters ({3} Arabic)",
        ["no_text"] = "   No text was found, so it came through as pictures.",
        ["ok"] = "✓ {0}",
        ["err"] = "✗ {0}: {1}",
        ["stopped"] = "■ Stopped",

        ["done"] = "Done: {0} file(s).",
        ["nothing"] = "Nothing was converted.",

        ["need_format"] = "Choose a format",
        ["need_format_body"] = "Tick PowerPoint, InDesign or both.",
        ["missing"] = "The converter isn't installed",
        ["missing_body"] = "Open the downloaded DocSmith file again: it reinstalls the app with " +
            "its converter.",
        ["no_start"] = "Couldn't start the converter",
        ["open_title"] = "Add PDFs or pictures",
        ["open_filter"] = "PDFs and pictures|*.pdf;*.png;*.jpg;*.jpeg;*.tif;*.tiff;*.bmp;*.gif;*.webp",
        ["folder"] = "Where should the files go? Cancel to save each next to its file.",
        ["about"] = "Turns PDFs and pictures into PowerPoint and InDesign files with live, editable " +
            "text, Arabic included. Everything else (images, logos, colours, layout) comes through " +
            "exactly as it looked. Nothing is uploaded: the text is read on this PC by " +
            "Windows' own text recognition.",
    };

    /// <summary>
    /// These should carry the same keys and the same placeholder numbers as the English table,
    /// because T passes the same arguments whichever table it reads. "stats", for example, needs
    /// {0} to {3}, even though they appear in a different wording here.
    /// </summary>
    private static readonly Dictionary<string, string> Ar = new()
    {
        ["menu_file"] = "&ملف",
        ["menu_add"] = "&إضافة ملفات…",
        ["menu_exit"] = "&خروج",
        ["menu_lang"] = "&اللغة",
        ["menu_help"] = "&مساعدة",
        ["menu_about"] = "&حول DocSmith",
        ["support"] = "ادعم VALNOVIK ♥",

        ["files"] = "ملفات PDF والصور المراد تحويلها (أو اسحبها إلى هنا)",
        ["add"] = "إضافة ملفات…",
        ["remove"] = "إزالة",
        ["clear"] = "مسح القائمة",
        ["make"] = "إنشاء",
        ["pptx"] = "PowerPoint (.pptx)",
        ["idml"] = "InDesign (.idml)",
        ["idml_tip"] = "صيغة \u200E.indd\u200E الخاصة بـ InDesign مغلقة ولا يكتبها إلا InDesign نفسه. أما " +
            "IDML فهي الصيغة المفتوحة المكافئة من Adobe: افتحها من File ▸ Open في InDesign " +
            "وستكون قابلة للتعديل بالكامل. تُحفظ في مجلد مع صورها.",
        ["arabic"] = "العربية",
        ["lookalikes"] = "توحيد الحروف الفارسية المشابهة (ی إلى ي، ک إلى ك)",
        ["tatweel"] = "إزالة التطويل (ـ)",
        ["ocr_ready"] = "التعرّف على النص: Windows ({0})",
        ["ocr_no_ar"] = "لا يستطيع Windows قراءة النص العربي على هذا الجهاز بعد، فيبقى العربي جزءاً " +
            "من الصورة. أضف اللغة العربية من إعدادات Windows (الوقت واللغة ▸ اللغة والمنطقة)، ثم " +
            "افتح DocSmith من جديد.",
        ["ocr_missing"] = "التعرّف على النص في Windows غير متاح على هذا الجهاز، فلن يصبح النص قابلاً " +
            "للتعديل، وستظهر الصفحات صوراً فقط.",
        ["add_arabic"] = "إضافة العربية…",
        ["save_next"] = "يحفظ بجوار كل ملف",
        ["save_to"] = "يحفظ في {0}",
        ["choose"] = "حفظ في…",
        ["convert"] = "تحويل",
        ["stop"] = "إيقاف",
        ["stopping"] = "جارٍ الإيقاف…",
        ["show"] = "عرض الملفات",

        ["intro"] = "أضف ملفات PDF أو صوراً، واختر PowerPoint أو InDesign أو كليهما، ثم اضغط تحويل. " +
            "يحمل كل ملف ناتج اسم ملفه الأصلي. لا يُرفع أي شيء.",
        ["reading"] = "جارٍ قراءة {0}…",
        ["page"] = "   جارٍ قراءة النص في الصفحة {0}…",
        ["build_pptx"] = "   جارٍ إنشاء ملف PowerPoint…",
        ["build_idml"] = "   جارٍ إنشاء ملف InDesign…",
        ["stats"] = "   الصفحات: {0} · مربعات النص: {1} · الأحرف: {2} (العربية: {3})",
        ["no_text"] = "   لم يُعثر على أي نص، فظهرت الصفحات صوراً.",
        ["ok"] = "✓ {0}",
        ["err"] = "✗ {0}: {1}",
        ["stopped"] = "■ تم الإيقاف",

        ["done"] = "تم: عدد الملفات {0}.",
        ["nothing"] = "لم يُحوَّل أي ملف.",

        ["need_format"] = "اختر صيغة",
        ["need_format_body"] = "اختر PowerPoint أو InDesign أو كليهما.",
        ["missing"] = "المحوّل غير مثبّت",
        ["missing_body"] = "افتح ملف DocSmith الذي نزّلته مرة أخرى، فهو يعيد تثبيت التطبيق مع المحوّل.",
        ["no_start"] = "تعذّر تشغيل المحوّل",
        ["open_title"] = "إضافة ملفات PDF أو صور",
        ["open_filter"] = "ملفات PDF والصور|*.pdf;*.png;*.jpg;*.jpeg;*.tif;*.tiff;*.bmp;*.gif;*.webp",
        ["folder"] = "أين تُحفظ الملفات؟ اضغط إلغاء ليُحفظ كل ملف بجوار أصله.",
        ["about"] = "يحوّل ملفات PDF والصور إلى ملفات PowerPoint وInDesign بنص حيّ قابل للتعديل، " +
            "والعربية ضمنها. وكل ما عدا ذلك من صور وشعارات وألوان وتخطيط يبقى تماماً كما كان. " +
            "لا يُرفع أي شيء: يُقرأ النص على هذا الجهاز بتقنية التعرّف على النص في Windows نفسه.",
    };
}
