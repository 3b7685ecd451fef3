using Windows.Graphics.Imaging;
using Windows.Globalization;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;

namespace DocSmith;

/// <summary>
/// Windows' own text recognition, on the PC. Each language given is asked; Arabic and the
/// other script are read by different engines and their readings merged, each word keeping
/// the place it was read from.
/// </summary>
internal static class WinOcr
{
    /// <summary>The PC's own recognisers: the Arabic one, and English (else any other one)
    /// beside it. On a machine with no Arabic recogniser only the rest are asked.</summary>
    public static IReadOnlyList<string> Languages()
    {
        try
        {
            List<string> all = OcrEngine.AvailableRecognizerLanguages.Select(l => l.LanguageTag).ToList();
            // The first Arabic tag in the recogniser list is taken, so with several Arabic
            // variants the choice follows that list's order.
            string? ar = all.FirstOrDefault(t => t.StartsWith("ar", StringComparison.OrdinalIgnoreCase));
            // When no English recogniser is installed, the first non-Arabic one stands in, so
            // Latin text is still read on a machine with only other languages.
            string? en = all.FirstOrDefault(t => t.StartsWith("en", StringComparison.OrdinalIgnoreCase))
                         ?? all.FirstOrDefault(t => !t.StartsWith("ar", StringComparison.OrdinalIgnoreCase));
            // The Arabic tag comes first, and a missing one is dropped, so the result holds zero,
            // one or two tags.
            return new[] { ar, en }.Where(t => t is not null).Select(t => t!).ToList();
        }
        catch (Exception)
        {
            // An empty list means no text recognition at all; pages then come through as pictures
            // only.
            return Array.Empty<string>();
        }
    }

    /// <summary>A language tag's display name in Windows' own naming.</summary>
    public static string Name(string tag)
    {
        try
        {
            // A malformed or unknown tag throws here, and the tag itself is then shown as its
            // name.
            return new Language(tag).DisplayName;
        }
        catch (Exception)
        {
            return tag;
        }
    }

    /// <summary>
    /// Runs one engine per tag on the same decoded bitmap, then merges the two readings. Tags with
    /// no engine on this PC are skipped.
    /// </summary>
    public static async Task<List<OcrLineBox>?> ReadAsync(string path, IReadOnlyList<string> tags)
    {
            StorageFile file = await StorageFile.GetFileFromPathAsync(path);
            using IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
            // Throws on a file that is not a readable picture; nothing here catches it, so the
            // caller gets the error.
            BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);

            // The engine reads at most OcrEngine.MaxImageDimension a side, so the picture is
            // decoded scaled down to fit, keeping its proportions.
            double fit = Math.Min(1.0, (double)OcrEngine.MaxImageDimension
                                       / Math.Max(decoder.PixelWidth, decoder.PixelHeight));
            // Math.Max(1, …) keeps a side from reaching zero. For example, 20000 by 10 pixels with
            // a 10000 limit gives fit 0.5, so 10000 by 5; a ratio that floors to 0 would become 1.
            var transform = new BitmapTransform
            {
                ScaledWidth = (uint)Math.Max(1, Math.Floor(decoder.PixelWidth * fit)),
                ScaledHeight = (uint)Math.Max(1, Math.Floor(decoder.PixelHeight * fit)),
                InterpolationMode = BitmapInterpolationMode.Fant
            };
            using SoftwareBitmap bitmap = await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform,
                ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

            // Either may stay null when its language has no tag or no engine, and Merge is passed
            // that null.
            List<OcrLineBox>? arabicLines = null, latinLines = null;

            foreach (string tag in tags)
            {
                // Tag strings come from Languages(), yet an engine can still be missing, so a null
                // result is skipped and not treated as an error.
                OcrEngine? engine = OcrEngine.TryCreateFromLanguage(new Language(tag));
                if (engine is null) continue;
                OcrResult result = await engine.RecognizeAsync(bitmap);
                var lines = new List<OcrLineBox>();
                foreach (var l in result.Lines)
                {
                    // Boxes are in the scaled bitmap's pixels, and its width and height are passed
                    // along so OcrLines.Line can place them relative to the page, whatever scale
                    // was used.
                    OcrLineBox? line = OcrLines.Line(l.Words
                        .Select(w => new OcrWord(w.Text, w.BoundingRect.X, w.BoundingRect.Y,
                                                 w.BoundingRect.Width, w.BoundingRect.Height)).ToList(),
                        bitmap.PixelWidth, bitmap.PixelHeight);
                    // A null from OcrLines.Line is dropped, so lines.Count can be less than
                    // result.Lines.Count.
                    if (line is not null) lines.Add(line);
                }
                // The Arabic reading and the other one are kept apart for OcrLines.Merge.
                if (tag.StartsWith("ar", StringComparison.OrdinalIgnoreCase))
                {
                    // A second Arabic tag would overwrite the first reading; Languages() never
                    // returns more than one.
                    arabicLines = lines;
                }
                else
                {
                    latinLines = lines;
                }
            }
            return OcrLines.Merge(arabicLines, latinLines);
    }
}
