/*
 * Tests OcrLines' Line and Merge on hand-made boxes, and WinOcr.ReadAsync on the sample picture
 * card.png and on a file that is not a picture.
 */
using Xunit;

namespace DocSmith.Tests;

public class OcrTests
{
    [Fact]
    public void LineJoinsTheWordsAndPlacesThemOnThePage()
    {
        // Only Invoice and 2024 are kept. Left is 10, top is min(20, 18) = 18, right is max(60,
        // 100) = 100 and bottom is max(30, 32) = 32. Over 200 by 100 this gives X 0.05, Y 0.18, W
        // 90/200 = 0.45 and H 0.14; the blank word at 0,0 would have pulled left and top to 0.
        OcrLineBox line = OcrLines.Line(new List<OcrWord>
        {
            new("Invoice", 10, 20, 50, 10), new(" ", 0, 0, 5, 5), new("2024", 70, 18, 30, 14),
        }, 200, 100)!;
        Assert.Equal("Invoice 2024", line.Text);
        // W and H are rounded because a subtraction followed by a division can leave a tiny
        // floating-point error.
        Assert.Equal((0.05, 0.18, 0.45, 0.14), (line.X, line.Y, Math.Round(line.W, 6), Math.Round(line.H, 6)));
        Assert.Null(OcrLines.Line(new List<OcrWord> { new("", 1, 1, 1, 1) }, 200, 100));
    }

    [Fact]
    public void MergeKeepsArabicLettersOverNoiseAndRunsTopToBottom()
    {
        var hello = new OcrLineBox("مرحبا", 0.6, 0.5, 0.3, 0.1);
        var digits = new OcrLineBox("2024", 0.2, 0.1, 0.1, 0.1);
        var lone = new OcrLineBox("سطر", 0.6, 0.9, 0.2, 0.05);
        var invoice = new OcrLineBox("Invoice 2024", 0.0, 0.1, 0.4, 0.1);
        var noise = new OcrLineBox("Lojo", 0.7, 0.52, 0.1, 0.1);
        var total = new OcrLineBox("Total", 0.0, 0.7, 0.2, 0.1);
        // hello has Arabic letters and overlaps noise, so noise goes. digits has none and overlaps
        // invoice, so digits goes. lone overlaps nothing and stays. Sorting by Y gives 0.1, 0.5,
        // 0.7, 0.9.
        Assert.Equal(new[] { invoice, hello, total, lone },
            OcrLines.Merge(new() { hello, digits, lone }, new() { total, noise, invoice }));
        Assert.Equal(new[] { invoice, total }, OcrLines.Merge(null, new() { total, invoice }));
        // With no other reading, nothing overlaps digits, so it is kept.
        Assert.Equal(new[] { digits, hello }, OcrLines.Merge(new() { hello, digits }, null));
    }

    [Fact]
    public async Task ReadAsyncReadsBothScriptsOfAPicture()
    {
        List<OcrLineBox> lines = (await WinOcr.ReadAsync(Path.Combine(AppContext.BaseDirectory, "data", "card.png"),
            WinOcr.Languages()))!;
        Assert.Equal(new[] { "Invoice 2024", "مرحبا بالعالم" }, lines.Select(l => l.Text));
        // Loose ranges are used because the recognised boxes vary from one reading to the next.
        Assert.True(lines[0].X < 0.05 && lines[0].Y < 0.1 && lines[0].W is > 0.3 and < 0.5);
        Assert.True(lines[1].X > 0.6 && lines[1].Y > 0.5 && lines[1].X + lines[1].W <= 1);
    }

    [Fact]
    public async Task ReadAsyncThrowsOnAFileThatIsNotAPicture()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a picture");
        await Assert.ThrowsAnyAsync<Exception>(() => WinOcr.ReadAsync(path, WinOcr.Languages()));
        File.Delete(path);
    }
}
