namespace DocSmith;

/// <summary>A line of text and its place, each as a fraction of the page's width and height.</summary>
internal sealed record OcrLineBox(string Text, double X, double Y, double W, double H);

/// <summary>
/// Turns an engine's words into lines placed on the page, and merges the Arabic reading of a
/// page with the other script's reading.
/// </summary>
internal static class OcrLines
{
    /// <summary>
    /// One line from its words, in the order given; the box is the union of the words' boxes,
    /// relative to a bitmap of width by height pixels. Null when no word has text.
    /// </summary>
    public static OcrLineBox? Line(List<OcrWord> words, int width, int height)
    {
        List<OcrWord> read = words.Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
        if (read.Count == 0) return null;
        double left = read.Min(w => w.X), top = read.Min(w => w.Y);
        double right = read.Max(w => w.X + w.W), bottom = read.Max(w => w.Y + w.H);
        return new OcrLineBox(string.Join(" ", read.Select(w => w.Text.Trim())),
            left / width, top / height, (right - left) / width, (bottom - top) / height);
    }

    /// <summary>
    /// An Arabic-reading line with Arabic letters wins over the other reading's lines that
    /// overlap it; one with none gives way to them. Lines that overlap nothing are kept from
    /// either reading. Either reading may be null. The result runs top to bottom.
    /// </summary>
    public static List<OcrLineBox> Merge(List<OcrLineBox>? arabic, List<OcrLineBox>? other)
    {
        arabic ??= new List<OcrLineBox>();
        other ??= new List<OcrLineBox>();
        List<OcrLineBox> strong = arabic.Where(l => HasArabic(l.Text)).ToList();
        return strong
            .Concat(arabic.Where(l => !HasArabic(l.Text) && !other.Any(o => Overlap(l, o))))
            .Concat(other.Where(o => !strong.Any(l => Overlap(l, o))))
            .OrderBy(l => l.Y)
            .ToList();
    }

    private static bool HasArabic(string text) => text.Any(c => char.IsLetter(c) &&
        (c is >= '\u0600' and <= '\u06FF' or >= '\u0750' and <= '\u077F' or >= '\u08A0' and <= '\u08FF'
            or >= '\uFB50' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF'));

    private static bool Overlap(OcrLineBox a, OcrLineBox b) =>
        a.X < b.X + b.W && b.X < a.X + a.W && a.Y < b.Y + b.H && b.Y < a.Y + a.H;
}
