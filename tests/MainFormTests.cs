/*
 * Checks how MainForm keeps its state. Settings saved through Program.Store before Open are
 * applied to the window, and choices made in one window are saved on close and read by the next
 * Open. The tests also cover the filtering of dropped paths, removing and clearing the queue, and
 * rebuilding the window in Arabic. Each test starts with an empty settings folder made by Ui's
 * constructor, so whatever a test leaves unset shows the first-run defaults.
 */
using Xunit;

namespace DocSmith.Tests;

public class MainFormTests : Ui
{
    [Fact]
    public void StartsWithTheSavedSettings()
    {
        // Lookalikes is not set here, and the check below expects its box to start unchecked.
        Program.Store.Save(new Settings { Pptx = false, Idml = true, Tatweel = true, Language = "ar",
            OutDir = Path.Combine(Temp, "Results") });
        using MainForm form = Open();
        Assert.False(Field<CheckBox>(form, "_pptx").Checked);
        Assert.True(Field<CheckBox>(form, "_idml").Checked);
        Assert.False(Field<CheckBox>(form, "_lookalikes").Checked);
        Assert.True(Field<CheckBox>(form, "_tatweel").Checked);
        Assert.Equal(RightToLeft.Yes, form.RightToLeft);
        // The label names only the last part of OutDir, Results, and not the full path.
        Assert.Equal("يحفظ في Results", Field<Label>(form, "_outLabel").Text);
    }

    [Fact]
    public void DropQueuesPdfsAndPicturesOnce()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Temp, "in")).FullName;
        foreach (string name in new[] { "x.pdf", "notes.txt", "deep/y.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name))!);
            File.WriteAllText(Path.Combine(folder, name), "");
        }
        using MainForm form = Open();
        // A.PDF is dropped as a repeat of a.pdf despite the different case, b.Jpeg passes its
        // extension check regardless of case, and c.docx is refused. The folder adds only x.pdf:
        // notes.txt is refused and deep/y.png is not reached. The second copy of the folder adds
        // nothing, and the /t paths need not exist.
        Drop(form, "/t/a.pdf", "/t/A.PDF", "/t/b.Jpeg", "/t/c.docx", folder, folder);
        Assert.Equal(new[] { "/t/a.pdf", "/t/b.Jpeg", Path.Combine(folder, "x.pdf") },
            Field<ListBox>(form, "_files").Items.Cast<string>());
    }

    [Fact]
    public void RemoveTakesTheSelectedRowsAndClearEmpties()
    {
        using MainForm form = Open();
        Drop(form, "/t/1.pdf", "/t/2.pdf", "/t/3.pdf", "/t/4.pdf");
        var files = Field<ListBox>(form, "_files");
        // With rows 0 and 2 selected, 1.pdf and 3.pdf go, leaving 2.pdf and 4.pdf.
        files.SetSelected(0, true);
        files.SetSelected(2, true);
        Button(form, "remove").PerformClick();
        Assert.Equal(new[] { "/t/2.pdf", "/t/4.pdf" }, files.Items.Cast<string>());
        Button(form, "clear").PerformClick();
        Assert.Empty(files.Items);
    }

    [Fact]
    public void ArabicRebuildsTheWindowAndIsKept()
    {
        using (MainForm form = Open())
        {
            Drop(form, "/t/a.pdf");
            // Menu items are matched by their shown text, so the language is picked by its own
            // name.
            ChooseLanguage(form, "العربية");
            Assert.Equal(RightToLeft.Yes, form.RightToLeft);
            Assert.Equal(new[] { "&ملف", "&اللغة", "&مساعدة" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Single(Find<Button>(form), b => b.Text == "إزالة");
            // The queued file survives the rebuild.
            Assert.Equal(new[] { "/t/a.pdf" }, Field<ListBox>(form, "_files").Items.Cast<string>());
            form.Close();
        }
        using MainForm next = Open();
        Assert.Equal(RightToLeft.Yes, next.RightToLeft);
        Assert.Equal("تحويل", Field<Button>(next, "_go").Text);
    }

    [Fact]
    public void ClosingSavesTheChoicesAndSize()
    {
        using (MainForm form = Open())
        {
            Field<CheckBox>(form, "_idml").Checked = true;
            Field<CheckBox>(form, "_lookalikes").Checked = true;
            form.ClientSize = new Size(900, 700);
            form.Close();
        }
        using MainForm next = Open();
        // _pptx is never set, so true here is the default.
        Assert.True(Field<CheckBox>(next, "_pptx").Checked);
        Assert.True(Field<CheckBox>(next, "_idml").Checked);
        Assert.True(Field<CheckBox>(next, "_lookalikes").Checked);
        Assert.False(Field<CheckBox>(next, "_tatweel").Checked);
        Assert.Equal(new Size(900, 700), next.ClientSize);
    }

    [Fact]
    public void LicenceItemFollowsArabic()
    {
        using MainForm form = Open();
        // The stub licence server refuses every activation, so the item shows the refused state,
        // first in English and then in Arabic after the switch.
        Assert.Equal("Licence: not activated", Field<ToolStripMenuItem>(form, "_licItem").Text);
        ChooseLanguage(form, "العربية");
        Assert.Equal("الترخيص: غير مفعّل", Field<ToolStripMenuItem>(form, "_licItem").Text);
    }
}
