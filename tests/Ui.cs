/*
 * Base class for the window tests. Each instance makes a fresh Temp folder and points
 * XDG_CONFIG_HOME inside it; the helpers then open MainForm, reach its private fields and handlers
 * by reflection, and pump the message loop until a condition holds. Parallel runs are turned off
 * for the assembly because the environment variable and Application.OpenForms are shared by the
 * whole process. Dispose disposes every open form and then deletes the folder.
 */
using System.Reflection;
using DocSmith;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocSmith.Tests;

/// <summary>Drives MainForm as a user would; each test gets its own settings folder.</summary>
public abstract class Ui : IDisposable
{
    protected readonly string Temp = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "docsmith-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Mono takes the application-data folder from this variable, so saved settings land under
    /// Temp/config.
    /// </summary>
    protected Ui() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));

    internal static MainForm Open()
    {
        var form = new MainForm();
        form.Show();
        // One pass lets the events raised on showing the window run before the test goes on.
        Pump(() => true);
        return form;
    }

    /// <summary>
    /// A wrong field name fails with a NullReferenceException.
    /// </summary>
    internal static T Field<T>(MainForm form, string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    /// <summary>
    /// The button is matched by its text in the current language; Single throws when no button or
    /// more than one matches.
    /// </summary>
    internal static Button Button(Control parent, string key) =>
        Find<Button>(parent).Single(b => b.Text == Words.T(key));

    /// <summary>
    /// Searches depth first and lists each control ahead of its children.
    /// </summary>
    internal static IEnumerable<T> Find<T>(Control parent) where T : Control =>
        parent.Controls.Cast<Control>().SelectMany(c => Find<T>(c).Prepend(c)).OfType<T>();

    internal static List<string> Log(MainForm form) => Field<ListBox>(form, "_log").Items.Cast<string>().ToList();

    /// <summary>
    /// Calls the protected OnDragDrop directly, so no drag-enter step runs first.
    /// </summary>
    internal static void Drop(MainForm form, params string[] paths) =>
        typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form,
            new object[] { new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0,
                DragDropEffects.Copy, DragDropEffects.Copy) });

    internal static void ChooseLanguage(MainForm form, string name) =>
        form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>())
            .Single(i => i.Text == name).PerformClick();

    /// <summary>Runs the window's events until done holds, for at most a minute.</summary>
    internal static void Pump(Func<bool> done)
    {
        var until = DateTime.Now.AddMinutes(1);
        // The loop makes at least one pass even when done already holds.
        do { Application.DoEvents(); Thread.Sleep(20); } while (!done() && DateTime.Now < until);
        // After a minute the test fails here.
        Assert.True(done());
    }

    protected string Data(string name, string? copy = null)
    {
        string path = Path.Combine(Temp, copy ?? name);
        // File.Copy throws when the target already exists, which is why copies of one file need
        // distinct names.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", name), path);
        return path;
    }

    public void Dispose()
    {
        // OpenForms is copied first because disposing a form removes it from that collection.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        Directory.Delete(Temp, true);
    }
}
