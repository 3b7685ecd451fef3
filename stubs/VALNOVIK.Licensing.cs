// Stand-in for the maker's licence host VALNOVIK.Licensing and its licence server, which can't be
// had here. The server always refuses: no key is made here and none is accepted.
using Valnovik.Common;

namespace VALNOVIK.Licensing;

public sealed class LicenceHost
{
    public static LicenceHost Shared { get; } = new();

    private IWin32Window? _owner;
    private string _lang = "en";
    private bool _refused;

    /// <summary>Raised when the state or its language changes.</summary>
    public event Action? Changed;

    /// <summary>The state, in the current language.</summary>
    public string MenuText => (_lang == "ar", _refused) switch
    {
        (true, true) => "الترخيص: غير مفعّل",
        (true, false) => "الترخيص: جارٍ التحقق…",
        (false, true) => "Licence: not activated",
        (false, false) => "Licence: checking…",
    };

    /// <summary>Asks the licence server for this product, once the window is shown.</summary>
    public void Start(IWin32Window owner, string productId, string productName, string vendor, string userAgent, string lang)
    {
        _owner = owner;
        _lang = lang;
        _refused = !LicenceServer.Activate(productId, userAgent);
        Changed?.Invoke();
    }

    public void SetLang(string lang)
    {
        _lang = lang;
        Changed?.Invoke();
    }

    /// <summary>The state, in a dialog over the window.</summary>
    public void Show() =>
        ValnovikDialogs.Note(_owner, _lang == "ar" ? "الترخيص" : "Licence", MenuText,
            _lang == "ar" ? "رفض خادم التراخيص التفعيل، فلا ترخيص مفعّل على هذا الجهاز."
                : "The licence server refused activation, so no licence is active on this PC.",
            TaskDialogIcon.Information);
}

/// <summary>Stand-in for the licence server: it refuses every request.</summary>
internal static class LicenceServer
{
    public static bool Activate(string productId, string userAgent) => false;
}
