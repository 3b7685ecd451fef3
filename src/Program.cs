using Valnovik.Common;

namespace DocSmith;

/// <summary>
/// Turns PDFs and pictures into editable PowerPoint and InDesign files, with the text kept as
/// text. Starts the app with its main window.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Product is built before Store because the settings store is keyed on it, and static fields
    /// start in the order they are written.
    /// </summary>
    internal static readonly ProductInfo Product =
        new("DocSmith", "DocSmith", "docsmith", "1.2.2");

    /// <summary>
    /// Shared by the whole app, so every window reads and saves the same settings object.
    /// </summary>
    internal static readonly SettingsStore<Settings> Store = SettingsStore<Settings>.For(Product);

    /// <summary>
    /// Windows Forms, the dialogs and the WebView2 control need a single-threaded apartment on the
    /// UI thread.
    /// </summary>
    [STAThread]
    private static int Main(string[] args) =>
        ValnovikApp.Run(Product, args, () => new MainForm());
}

/// <summary>What folder, which formats, and which Arabic tidying was wanted last time.</summary>
internal sealed class Settings
{
    /// <summary>Empty saves each file next to itself.</summary>
    public string OutDir { get; set; } = "";
    /// <summary>PowerPoint. On by default.</summary>
    public bool Pptx { get; set; } = true;
    /// <summary>InDesign. Off by default.</summary>
    public bool Idml { get; set; }
    /// <summary>ی ک replaced with ي ك.</summary>
    public bool Lookalikes { get; set; }
    /// <summary>The ـ stretching letters removed.</summary>
    public bool Tatweel { get; set; }
    /// <summary>ar or en, empty following Windows.</summary>
    public string Language { get; set; } = "";
    /// <summary>The window's size.</summary>
    public int Width { get; set; } = 820;
    /// <summary>
    /// Used together with Width when the window is sized at start-up.
    /// </summary>
    public int Height { get; set; } = 640;
}
