/*
 * Drives MainForm's conversion from start to finish through the Ui helpers: files are dropped,
 * clicking _go starts a run, and clicking it again during a run stops it. Pump then waits until a
 * given log line appears and Ended holds. The five tests cover a full run that writes both output
 * formats, a broken picture that fails on its own, stopping a run, output lines that are not
 * events, and closing the window mid-run.
 */
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace DocSmith.Tests;

public class ConvertTests : Ui
{
    /// <summary>
    /// Every wait below pairs Ended with a log line, so the button is checked only after the run
    /// has written that line.
    /// </summary>
    private static bool Ended(MainForm form) =>
        Field<Button>(form, "_go").Text == Words.T("convert") && Field<Button>(form, "_go").Enabled;

    [Fact]
    public void ConvertReadsEachPageAndWritesBothFormats()
    {
        using MainForm form = Open();
        Drop(form, Data("card.png"), Data("scan.pdf"));
        Field<CheckBox>(form, "_idml").Checked = true;
        Field<Button>(form, "_go").PerformClick();
        // Two inputs times two formats (pptx is on by default and idml is ticked above) gives the
        // 4 files that are counted and read back below.
        Pump(() => Log(form).Contains("Done: 4 file(s).") && Ended(form));
        List<string> log = Log(form);
        Assert.Contains("Reading card.png…", log);
        Assert.Contains("   reading the text on page 1…", log);
        // Only the start and the end of this summary line are pinned; the counts between them are
        // left free.
        Assert.Contains(log, l => l.StartsWith("   1 pages · 2 text blocks") && l.EndsWith("(12 Arabic)"));
        Assert.Contains("✓ scan.pdf", log);
        // The outputs are read from Temp, the folder that Data copied the inputs into, and each
        // one must hold both the Latin line and the Arabic line.
        foreach (string output in new[] { "card.pptx.txt", "card.idml.txt", "scan.pptx.txt", "scan.idml.txt" })
        {
            string text = File.ReadAllText(Path.Combine(Temp, output));
            Assert.Contains("Invoice 2024", text);
            Assert.Contains("مرحبا بالعالم", text);
        }
        Assert.True(Button(form, "show").Visible);
    }

    [Fact]
    public void AFileThatIsNotAPictureFailsAlone()
    {
        string bad = Path.Combine(Temp, "bad.png");
        // The .png name lets the file through the drop filter, so the failure happens only when
        // the picture is decoded.
        File.WriteAllText(bad, "not a picture");
        using MainForm form = Open();
        Drop(form, bad);
        Field<Button>(form, "_go").PerformClick();
        // With the only file failing, the run ends on this line instead of a Done count.
        Pump(() => Log(form).Contains("Nothing was converted.") && Ended(form));
        Assert.Contains(Log(form), l => l.StartsWith("✗ bad.png: "));
    }

    [Fact]
    public void StopEndsTheRun()
    {
        using MainForm form = Open();
        // Three copies of one PDF under different names give the run a third file that the stop
        // must keep from starting.
        Drop(form, Data("scan.pdf", "1.pdf"), Data("scan.pdf", "2.pdf"), Data("scan.pdf", "3.pdf"));
        Field<Button>(form, "_go").PerformClick();
        Pump(() => Log(form).Contains("Reading 1.pdf…"));
        // A second click on _go during a run acts as the stop.
        Field<Button>(form, "_go").PerformClick();
        Pump(() => Log(form).Contains("■ Stopped") && Ended(form));
        Assert.DoesNotContain("Reading 3.pdf…", Log(form));
    }

    [Fact]
    public void ALineThatIsNotAnEventGoesToTheLogAsText()
    {
        using MainForm form = Open();
        // OnLine is called by reflection with a null sender; malformed JSON and JSON that is not
        // an event must both be logged as text, indented by three spaces.
        foreach (string line in new[] { "{not json", "{\"file\": \"a.pdf\"}" })
            typeof(MainForm).GetMethod("OnLine", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(form, new object?[] { null, line });
        Assert.Contains("   {not json", Log(form));
        Assert.Contains("   {\"file\": \"a.pdf\"}", Log(form));
    }

    [Fact]
    public void ClosingTheWindowDuringARunEndsIt()
    {
        Exception? unhandled = null;
        AppDomain.CurrentDomain.UnhandledException += (_, e) => unhandled = (Exception)e.ExceptionObject;
        MainForm form = Open();
        Drop(form, Data("scan.pdf"));
        Field<Button>(form, "_go").PerformClick();
        Pump(() => Log(form).Contains("Reading scan.pdf…"));
        // _run is taken before Close so the process can still be awaited once the window is gone.
        Process run = Field<Process>(form, "_run");
        form.Close();
        // Mono raises Exited in WaitForExit or on a pool thread; neither may fail once the window is gone.
        Assert.True(run.WaitForExit(10000));
        // The pause gives an Exited handler on a pool thread time to run before the check.
        Thread.Sleep(1000);
        Assert.Null(unhandled);
    }
}
