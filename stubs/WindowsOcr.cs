// Stand-in for Windows' own text recognition (Windows.Media.Ocr and the WinRT types around it),
// which can't run here: the members that WinOcr.cs calls. Recognition is handed on to tesseract
// (Debian's tesseract-ocr and its language models); pictures are decoded with System.Drawing.
using System.Diagnostics;
using System.Globalization;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Graphics.Imaging;

namespace Windows.Foundation
{
    public readonly record struct Rect(double X, double Y, double Width, double Height);
}

namespace Windows.Globalization
{
    public sealed class Language
    {
        /// <summary>A malformed tag throws.</summary>
        public Language(string tag)
        {
            Culture = CultureInfo.GetCultureInfo(tag);
            LanguageTag = tag;
        }

        internal CultureInfo Culture { get; }
        public string LanguageTag { get; }
        public string DisplayName => Culture.DisplayName;
    }
}

namespace Windows.Storage
{
    using Windows.Storage.Streams;

    public enum FileAccessMode { Read }

    public sealed class StorageFile
    {
        private readonly string _path;

        private StorageFile(string path) => _path = path;

        public static Task<StorageFile> GetFileFromPathAsync(string path) =>
            File.Exists(path) ? Task.FromResult(new StorageFile(path)) : throw new FileNotFoundException(path, path);

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode mode) =>
            Task.FromResult<IRandomAccessStream>(new FileRandomAccessStream(File.OpenRead(_path)));
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        Stream Stream { get; }
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStream
    {
        public FileRandomAccessStream(Stream stream) => Stream = stream;
        public Stream Stream { get; }
        public void Dispose() => Stream.Dispose();
    }
}

namespace Windows.Graphics.Imaging
{
    using Windows.Storage.Streams;

    public enum BitmapInterpolationMode { Fant }
    public enum BitmapPixelFormat { Bgra8 }
    public enum BitmapAlphaMode { Premultiplied }
    public enum ExifOrientationMode { IgnoreExifOrientation }
    public enum ColorManagementMode { DoNotColorManage }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }
        public uint ScaledHeight { get; set; }
        public BitmapInterpolationMode InterpolationMode { get; set; }
    }

    public sealed class BitmapDecoder
    {
        private readonly Bitmap _image;

        private BitmapDecoder(Bitmap image) => _image = image;

        public uint PixelWidth => (uint)_image.Width;
        public uint PixelHeight => (uint)_image.Height;

        /// <summary>Throws ArgumentException on a stream that is not a readable picture.</summary>
        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream) =>
            Task.FromResult(new BitmapDecoder(new Bitmap(stream.Stream)));

        /// <summary>
        /// Windows converts the frame to the requested pixel format and alpha mode and applies the
        /// orientation, colour-management and interpolation choices; this stub ignores all of them
        /// and only resizes the image to the transform's ScaledWidth and ScaledHeight.
        /// </summary>
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alpha,
            BitmapTransform transform, ExifOrientationMode orientation, ColorManagementMode colour) =>
            Task.FromResult(new SoftwareBitmap(new Bitmap(_image, (int)transform.ScaledWidth, (int)transform.ScaledHeight)));
    }

    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(Bitmap image) => Image = image;

        internal Bitmap Image { get; }
        public int PixelWidth => Image.Width;
        public int PixelHeight => Image.Height;
        public void Dispose() => Image.Dispose();
    }
}

namespace Windows.Media.Ocr
{
    public sealed class OcrEngine
    {
        /// <summary>Words read with a lower confidence are taken as noise.</summary>
        private const int MinConfidence = 60;

        private readonly string _model;

        private OcrEngine(string model) => _model = model;

        public static uint MaxImageDimension => 10000;

        /// <summary>The installed models that name a language; throws when tesseract can't run.</summary>
        public static IReadOnlyList<Language> AvailableRecognizerLanguages =>
            Models().Select(m => m.Tag).Select(t => new Language(t)).ToList();

        /// <summary>An engine with the model of that language, null when none is installed.</summary>
        public static OcrEngine? TryCreateFromLanguage(Language language)
        {
            string? model = Models().Where(m => m.Tag == language.Culture.TwoLetterISOLanguageName)
                .Select(m => m.Model).FirstOrDefault();
            return model is null ? null : new OcrEngine(model);
        }

        /// <summary>Reads the bitmap; word boxes are in its pixels.</summary>
        public async Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            bitmap.Image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            try
            {
                string tsv = await Task.Run(() => Tesseract(png, "stdout", "-l", _model, "tsv"));
                var lines = new List<OcrLine>();
                string? key = null;
                foreach (string[] row in tsv.Split('\n').Skip(1).Select(r => r.TrimEnd('\r').Split('\t')))
                {
                    // level, page, block, paragraph, line, word, left, top, width, height, conf, text
                    if (row.Length < 12 || row[0] != "5" || row[11].Trim().Length == 0) continue;
                    if (double.Parse(row[10], CultureInfo.InvariantCulture) < MinConfidence) continue;
                    string line = $"{row[2]}.{row[3]}.{row[4]}";
                    if (line != key) lines.Add(new OcrLine());
                    key = line;
                    double[] box = row.Skip(6).Take(4).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    lines[^1].Words.Add(new OcrWord(row[11], new Rect(box[0], box[1], box[2], box[3])));
                }
                return new OcrResult(lines);
            }
            finally
            {
                File.Delete(png);
            }
        }

        /// <summary>The installed models, each with the tag of its language; models of no language are left out.</summary>
        private static IEnumerable<(string Model, string Tag)> Models() =>
            from model in Tesseract("--list-langs").Split('\n').Skip(1).Select(m => m.Trim())
            let culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => c.ThreeLetterISOLanguageName == model)
            where model.Length > 0 && culture is not null
            select (model, culture.TwoLetterISOLanguageName);

        private static string Tesseract(params string[] args)
        {
            var start = new ProcessStartInfo("tesseract", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            using Process run = Process.Start(start)!;
            Task<string> errors = run.StandardError.ReadToEndAsync();
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            if (run.ExitCode != 0) throw new InvalidOperationException("tesseract: " + errors.Result.Trim());
            return output;
        }
    }

    /// <summary>
    /// In Windows an OcrResult also has Text and TextAngle; this stub has only Lines.
    /// </summary>
    public sealed class OcrResult
    {
        internal OcrResult(IReadOnlyList<OcrLine> lines) => Lines = lines;
        public IReadOnlyList<OcrLine> Lines { get; }
    }

    /// <summary>
    /// In Windows an OcrLine also has a Text property that joins its words; this stub has only
    /// Words.
    /// </summary>
    public sealed class OcrLine
    {
        public List<OcrWord> Words { get; } = new();
    }

    public sealed class OcrWord
    {
        internal OcrWord(string text, Rect boundingRect) => (Text, BoundingRect) = (text, boundingRect);
        public string Text { get; }
        public Rect BoundingRect { get; }
    }
}
