// Stand-in for the maker's shared library Valnovik.Common, which can't be had here: the members
// that DocSmith calls, written from its callers. The support entries stand in for a donation
// page and billing service that are not rebuilt.
using System.Text.Json;

namespace Valnovik.Common;

/// <summary>Who the product is: its name, the name shown, its id and its version.</summary>
public sealed record ProductInfo(string Name, string DisplayName, string Id, string Version);

/// <summary>One product's settings, saved as JSON in the user's application-data folder.</summary>
public sealed class SettingsStore<T> where T : new()
{
    private readonly ProductInfo _product;

    private SettingsStore(ProductInfo product) => _product = product;

    public static SettingsStore<T> For(ProductInfo product) => new(product);

    /// <summary>Looked up at each call, so the file follows the application-data folder.</summary>
    private string SettingsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _product.Name, "settings.json");

    /// <summary>The saved settings, or new ones when nothing is saved or the file can't be read.</summary>
    public T Load()
    {
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(SettingsFile)) ?? new T();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new T();
        }
    }

    /// <summary>Writes the settings; IOException and UnauthorizedAccessException reach the caller.</summary>
    public void Save(T settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
    }
}

public static class ValnovikApp
{
    /// <summary>Sets up Windows Forms and runs the main window; the result is the exit code.</summary>
    public static int Run(ProductInfo product, string[] args, Func<Form> create)
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(create());
        return 0;
    }
}

public static class ValnovikDialogs
{
    /// <summary>A modal message over owner.</summary>
    public static void Note(IWin32Window? owner, string title, string heading, string body, TaskDialogIcon icon) =>
        MessageBox.Show(owner, heading + "\n\n" + body, title, MessageBoxButtons.OK, icon switch
        {
            TaskDialogIcon.Error => MessageBoxIcon.Error,
            TaskDialogIcon.Warning => MessageBoxIcon.Warning,
            _ => MessageBoxIcon.Information,
        });
}

public static class ValnovikTheme
{
    /// <summary>The colour of secondary text.</summary>
    public static Color SubtleText => Color.FromArgb(96, 96, 96);

    /// <summary>Makes the main action stand out.</summary>
    public static void StyleAccentButton(Button button)
    {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 0;
        button.BackColor = Color.FromArgb(0, 95, 184);
        button.ForeColor = Color.White;
        button.Font = new Font(button.Font, FontStyle.Bold);
    }
}

/// <summary>The maker's support entries. No support service is offered in this build.</summary>
public static class LockedUi
{
    public static ToolStripMenuItem SupportMenuItem()
    {
        var item = new ToolStripMenuItem();
        item.Click += (_, _) => NotOffered(Form.ActiveForm);
        return item;
    }

    public static Button SupportButton()
    {
        var button = new Button { AutoSize = true };
        button.Click += (_, _) => NotOffered(button.FindForm());
        return button;
    }

    private static void NotOffered(IWin32Window? owner) =>
        ValnovikDialogs.Note(owner, "Support", "Support isn't offered in this build",
            "This build has no support or donation service.", TaskDialogIcon.Information);
}
