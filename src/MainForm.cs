/*
 * Collects PDF and image paths, lets the user choose output formats and Arabic text options, and
 * converts the files by running a Python worker script as a child process. Start builds the
 * worker's command line from the current choices and launches it. Each line the worker writes to
 * standard output is passed to the UI thread and handled by OnLine, which logs progress and
 * collects produced paths. For "ocr" events, OnLine calls Answer, which recognizes the page image
 * and writes a JSON reply back on standard input. _run holds the live process from a successful
 * Start until Finish; settings are loaded when the form is created and saved when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DocSmith;

sealed class MainForm : Form {
    /// <summary>The extensions of the files the user can add.</summary>
    private static readonly string[] InputExtensions =
        { ".pdf", ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif", ".webp" };

    /// <summary>
    /// Read once when the form is created. SaveChoices and ChooseFolder write back into it, and it
    /// is saved to disk only in OnFormClosing.
    /// </summary>
    private readonly Settings _s = Program.Store.Load();
    /// <summary>
    /// Recognition language tags, read once. They are passed to the worker as --ocr-langs and to
    /// every WinOcr.ReadAsync call; an empty list shows the missing-OCR warning.
    /// </summary>
    private readonly IReadOnlyList<string> _langs = WinOcr.Languages();
    /// <summary>
    /// The input files in display order. The list box only mirrors this list through ShowFiles, so
    /// a selected index in _files is the same index here.
    /// </summary>
    private readonly List<string> _paths = new();
    /// <summary>
    /// Output paths reported by "ok" events during the current run. Cleared by Start and used for
    /// the final count and the Show button.
    /// </summary>
    private readonly List<string> _produced = new();
    /// <summary>
    /// Guards writes to the worker's standard input. OCR replies are written from pool threads and
    /// the cancel line from the UI thread, so without the lock two lines could interleave.
    /// </summary>
    private readonly object _stdin = new();

    private ListBox _files = null!;
    private ListBox _log = null!;
    private CheckBox _pptx = null!, _idml = null!, _lookalikes = null!, _tatweel = null!;
    private Label _outLabel = null!;
    private Button _go = null!, _open = null!;
    private ProgressBar _bar = null!;
    /// <summary>
    /// Null while idle. Start sets it, Finish disposes and clears it, and the Convert/Stop button
    /// and SetLanguage both branch on it.
    /// </summary>
    private Process? _run;
    /// <summary>
    /// Page counter for the log: each "status" event resets it and each "ocr" event increments it.
    /// </summary>
    private int _page;
    private ToolStripMenuItem? _licItem;

    public MainForm() {
        // Selected before BuildUi, because BuildUi reads every text through Words.T.
        Words.Use(_s.Language);
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Text = Program.Product.DisplayName;
        Font = new Font("Segoe UI", 9.75F);
        MinimumSize = new Size(700, 560);
        // The saved size is clamped to the minimum; for example, a saved 640×500 opens as 700×560.
        ClientSize = new Size(Math.Max(MinimumSize.Width, _s.Width), Math.Max(MinimumSize.Height, _s.Height));
        StartPosition = FormStartPosition.CenterScreen;
        AllowDrop = true;
        // Only file drops are accepted, shown with the copy cursor; anything else is refused.
        DragEnter += (_, e) => e.Effect =
            e.Data?.GetDataPresent(DataFormats.FileDrop) == true ? DragDropEffects.Copy : DragDropEffects.None;
        // Dropped folders are expanded by AddFiles just like chosen files.
        DragDrop += (_, e) => { if (e.Data?.GetData(DataFormats.FileDrop) is string[] dropped) AddFiles(dropped); };
        BuildUi();
        // The licence menu item follows the licence state. Subscribed once, here, because
        // BuildUi recreates the item on every language change.
        VALNOVIK.Licensing.LicenceHost.Shared.Changed += () => {
            if (_licItem != null) _licItem.Text = VALNOVIK.Licensing.LicenceHost.Shared.MenuText;
        };
        // Not in the constructor: the form must be on screen before a dialog opens over it.
        Shown += (_, _) => VALNOVIK.Licensing.LicenceHost.Shared.Start(
            this, "docsmith", "DocSmith", "DocSmith", "DocSmith/" + Program.Product.Version,
            Words.Arabic ? "ar" : "en");
    }

    /// <summary>
    /// Clears every control and rebuilds the whole window from the current language and state, both
    /// at construction and on each language change. Every control field is reassigned here, and
    /// checkbox states are read back from _s, which is why SetLanguage saves the choices first.
    /// </summary>
    private void BuildUi() {
        SuspendLayout();
        Controls.Clear();
        RightToLeft = Words.Arabic ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = Words.Arabic; // flips the file row and the language name with it

        var menu = new MenuStrip();
        var file = new ToolStripMenuItem(Words.T("menu_file"));
        file.DropDownItems.Add(Words.T("menu_add"), null, (_, _) => Browse());
        file.DropDownItems.Add(new ToolStripSeparator());
        file.DropDownItems.Add(Words.T("menu_exit"), null, (_, _) => Close());
        var lang = new ToolStripMenuItem(Words.T("menu_lang"));
        foreach (var (id, name) in new[] { ("en", "English"), ("ar", "العربية") }) {
            // The Arabic item is ticked when Words.Arabic is true, and English otherwise.
            var choice = new ToolStripMenuItem(name) { Checked = (id == "ar") == Words.Arabic };
            choice.Click += (_, _) => SetLanguage(id);
            lang.DropDownItems.Add(choice);
        }
        var help = new ToolStripMenuItem(Words.T("menu_help"));
        help.DropDownItems.Add(Words.T("menu_about"), null, (_, _) =>
            Valnovik.Common.ValnovikDialogs.Note(this, Program.Product.DisplayName, $"{Program.Product.DisplayName} {Program.Product.Version}",
                Words.T("about"), TaskDialogIcon.Information));
        _licItem = new ToolStripMenuItem(VALNOVIK.Licensing.LicenceHost.Shared.MenuText,
            null, (_, _) => VALNOVIK.Licensing.LicenceHost.Shared.Show());
        help.DropDownItems.Add(_licItem);
        help.DropDownItems.Add(new ToolStripSeparator());
        var support = Valnovik.Common.LockedUi.SupportMenuItem();
        support.Text = Words.T("support");
        help.DropDownItems.Add(support);
        menu.Items.AddRange(new ToolStripItem[] { file, lang, help });
        MainMenuStrip = menu;

        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12, 8, 12, 2) };
        var supportButton = Valnovik.Common.LockedUi.SupportButton();
        supportButton.Text = Words.T("support");
        top.Controls.Add(supportButton);

        // The nine rows are: the file buttons, the file list, six auto-sized rows (formats, Arabic
        // options, OCR line, output folder, actions, progress bar), and the log. The two percent
        // rows split the remaining height 55:45.
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 9,
            Padding = new Padding(16, 4, 16, 12) };
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));                                  // file buttons
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 55));                               // files
        for (int i = 0; i < 6; i++) root.RowStyles.Add(new RowStyle(SizeType.AutoSize));      // choices
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 45));                               // log

        var row = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false };
        row.Controls.Add(new Label { Text = Words.T("files"), AutoSize = true, Font = new Font(Font, FontStyle.Bold),
            Margin = new Padding(0, 8, 12, 0) });
        var add = new Button { Text = Words.T("add"), AutoSize = true };
        add.Click += (_, _) => Browse();
        var remove = new Button { Text = Words.T("remove"), AutoSize = true };
        remove.Click += (_, _) => {
            // Removes from the highest index down, so earlier removals don't shift later ones.
            // With items 1 and 3 of 5 selected, index 3 goes first, then 1.
            foreach (int i in _files.SelectedIndices.Cast<int>().OrderByDescending(i => i)) _paths.RemoveAt(i);
            ShowFiles();
        };
        var clear = new Button { Text = Words.T("clear"), AutoSize = true };
        clear.Click += (_, _) => { _paths.Clear(); ShowFiles(); };
        row.Controls.AddRange(new Control[] { add, remove, clear });
        root.Controls.Add(row, 0, 0);

        // File paths keep left-to-right order even when the form is mirrored for Arabic.
        _files = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false,
            SelectionMode = SelectionMode.MultiExtended, HorizontalScrollbar = true,
            RightToLeft = RightToLeft.No };
        root.Controls.Add(_files, 0, 1);
        ShowFiles();

        var tip = new ToolTip();
        var formats = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 0) };
        formats.Controls.Add(new Label { Text = Words.T("make"), AutoSize = true, Margin = new Padding(0, 8, 8, 0) });
        _pptx = new CheckBox { Text = Words.T("pptx"), AutoSize = true, Checked = _s.Pptx, Margin = new Padding(0, 6, 12, 0) };
        _idml = new CheckBox { Text = Words.T("idml"), AutoSize = true, Checked = _s.Idml, Margin = new Padding(0, 6, 12, 0) };
        tip.SetToolTip(_idml, Words.T("idml_tip"));
        // Ensures at least one format is ticked whenever the UI is built: if the saved settings
        // had both off, PPTX is turned on.
        if (!_pptx.Checked && !_idml.Checked) _pptx.Checked = true;
        formats.Controls.AddRange(new Control[] { _pptx, _idml });
        root.Controls.Add(formats, 0, 2);

        var what = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        what.Controls.Add(new Label { Text = Words.T("arabic"), AutoSize = true, Margin = new Padding(0, 8, 8, 0) });
        _lookalikes = new CheckBox { Text = Words.T("lookalikes"), AutoSize = true,
            Checked = _s.Lookalikes, Margin = new Padding(0, 6, 12, 0) };
        _tatweel = new CheckBox { Text = Words.T("tatweel"), AutoSize = true,
            Checked = _s.Tatweel, Margin = new Padding(0, 6, 12, 0) };
        what.Controls.AddRange(new Control[] { _lookalikes, _tatweel });
        root.Controls.Add(what, 0, 3);

        var ocr = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        // Any tag starting with "ar" in any case counts, for example "ar-SA".
        bool hasArabic = _langs.Any(t => t.StartsWith("ar", StringComparison.OrdinalIgnoreCase));
        // Three cases: no languages shows a warning; languages including Arabic show a tick and
        // the list; languages without Arabic show the list, then a second warning and a button
        // that opens the Windows language page.
        string line = _langs.Count == 0 ? "⚠ " + Words.T("ocr_missing")
            : (hasArabic ? "✓ " : "") + Words.T("ocr_ready", string.Join(", ", _langs.Select(WinOcr.Name)));
        ocr.Controls.Add(new Label { Text = line, AutoSize = true, MaximumSize = new Size(640, 0),
            ForeColor = Valnovik.Common.ValnovikTheme.SubtleText, Margin = new Padding(0, 8, 8, 0) });
        if (_langs.Count > 0 && !hasArabic) {
            ocr.Controls.Add(new Label { Text = "⚠ " + Words.T("ocr_no_ar"), AutoSize = true,
                MaximumSize = new Size(640, 0), Margin = new Padding(0, 4, 8, 0) });
            var addArabic = new Button { Text = Words.T("add_arabic"), AutoSize = true };
            addArabic.Click += (_, _) => OpenSettings();
            ocr.Controls.Add(addArabic);
        }
        root.Controls.Add(ocr, 0, 4);

        var folder = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0, 6, 0, 0) };
        _outLabel = new Label { AutoSize = true, Margin = new Padding(0, 8, 8, 0) };
        var choose = new Button { Text = Words.T("choose"), AutoSize = true };
        choose.Click += (_, _) => ChooseFolder();
        folder.Controls.AddRange(new Control[] { _outLabel, choose });
        ShowOutDir();
        root.Controls.Add(folder, 0, 5);

        var actions = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 6) };
        // The caption and the Show button's visibility come from _run and _produced instead of
        // assuming the idle state.
        _go = new Button { Text = _run == null ? Words.T("convert") : Words.T("stop"), AutoSize = true,
            Padding = new Padding(12, 4, 12, 4) };
        Valnovik.Common.ValnovikTheme.StyleAccentButton(_go);
        _go.Click += (_, _) => { if (_run == null) Start(); else Stop(); };
        _open = new Button { Text = Words.T("show"), AutoSize = true, Visible = _produced.Count > 0 && _run == null };
        _open.Click += (_, _) => ShowProduced();
        actions.Controls.AddRange(new Control[] { _go, _open });
        root.Controls.Add(actions, 0, 6);

        _bar = new ProgressBar { Dock = DockStyle.Fill, Visible = false };
        root.Controls.Add(_bar, 0, 7);

        _log = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
        root.Controls.Add(_log, 0, 8);

        // Docked controls added later are laid out first, so the menu sits on top, the support row
        // below it, and root fills the rest.
        Controls.Add(root);
        Controls.Add(top);
        Controls.Add(menu);
        ResumeLayout(true);
        // _log is a new list box after each rebuild, so earlier log lines are gone and the intro
        // line starts it again.
        Log(Words.T("intro"));
    }

    /// <summary>Rebuilds in the other language, keeping the files and the choices, and
    /// passes the language on to the licence host.</summary>
    private void SetLanguage(string id) {
        // Language can't change while a conversion runs.
        if (_run != null) return;
        // Must come before BuildUi, which re-reads the ticks from _s.
        SaveChoices();
        _s.Language = id;
        Words.Use(id);
        BuildUi();
        VALNOVIK.Licensing.LicenceHost.Shared.SetLang(id);
    }

    /// <summary>Opens the Windows page where recognition languages are added.</summary>
    private static void OpenSettings() {
        // If the settings page can't be opened, nothing is shown.
        try { Process.Start(new ProcessStartInfo("ms-settings:regionlanguage") { UseShellExecute = true }); }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { }
    }

    private void Browse() {
        using var dialog = new OpenFileDialog {
            Filter = Words.T("open_filter"), Multiselect = true, Title = Words.T("open_title") };
        if (dialog.ShowDialog(this) == DialogResult.OK) AddFiles(dialog.FileNames);
    }

    /// <summary>
    /// A folder path adds the files directly inside it. EnumerateFiles returns no subfolders, so
    /// nested folders are not searched. Unsupported extensions are skipped silently, and a path
    /// already listed is skipped even if its case differs.
    /// </summary>
    private void AddFiles(IEnumerable<string> paths) {
        foreach (string path in paths) {
            if (Directory.Exists(path)) AddFiles(Directory.EnumerateFiles(path));
            else if (InputExtensions.Contains(Path.GetExtension(path).ToLowerInvariant())
                && !_paths.Contains(path, StringComparer.OrdinalIgnoreCase)) _paths.Add(path);
        }
        ShowFiles();
    }

    /// <summary>
    /// Rebuilds the list from _paths, so any selection is lost.
    /// </summary>
    private void ShowFiles() {
        _files.BeginUpdate();
        _files.Items.Clear();
        foreach (var path in _paths) _files.Items.Add(path);
        _files.EndUpdate();
    }

    private void ChooseFolder() {
        using var dialog = new FolderBrowserDialog { Description = Words.T("folder") };
        // Cancelling the dialog sets the folder to empty; with an empty folder, Start passes no
        // --out option.
        _s.OutDir = dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : "";
        ShowOutDir();
    }

    private void ShowOutDir() {
        // Shows only the folder's last name. The trailing backslash is trimmed first, so "D:\Out\"
        // shows "Out"; if the name part is empty, the full path is shown.
        _outLabel.Text = _s.OutDir.Length == 0 ? Words.T("save_next")
            : Words.T("save_to", Path.GetFileName(_s.OutDir.TrimEnd('\\')) is { Length: > 0 } name ? name : _s.OutDir);
    }

    private void Log(string line) {
        _log.Items.Add(line);
        // Scrolls so the newest line is visible.
        _log.TopIndex = Math.Max(0, _log.Items.Count - 1);
    }

    // --- running the converter -------------------------------------------------------

    private void Start() {
        // With no files, opens the file dialog once; if still none are added, nothing starts.
        if (_paths.Count == 0) { Browse(); if (_paths.Count == 0) return; }
        if (!_pptx.Checked && !_idml.Checked) {
            Valnovik.Common.ValnovikDialogs.Note(this, Program.Product.DisplayName, Words.T("need_format"), Words.T("need_format_body"),
                TaskDialogIcon.Warning);
            return;
        }

        // The interpreter and script are looked up under the application folder, which is also the
        // child's working directory.
        string root = AppContext.BaseDirectory;
        string python = Path.Combine(root, "python", "python.exe");
        string worker = Path.Combine(root, "app", "worker.py");
        if (!File.Exists(python) || !File.Exists(worker)) {
            Valnovik.Common.ValnovikDialogs.Note(this, Program.Product.DisplayName, Words.T("missing"), Words.T("missing_body"),
                TaskDialogIcon.Error);
            return;
        }
        // UTF-8 without a byte-order mark, so none precedes the first line on any of the three
        // streams.
        var utf8 = new UTF8Encoding(false);
        var start = new ProcessStartInfo(python) {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = utf8, StandardErrorEncoding = utf8, StandardInputEncoding = utf8,
            WorkingDirectory = root,
        };
        // Joins the ticked formats in fixed order, for example "pptx,idml" or "idml".
        string formats = string.Join(",", new[] { (Box: _pptx, Format: "pptx"), (Box: _idml, Format: "idml") }
            .Where(f => f.Box.Checked).Select(f => f.Format));
        // Python's -I (isolated mode) and -X utf8 must come before the script path. Everything
        // after the script goes to the worker, with the input paths last, after all options.
        foreach (string arg in new[] { "-I", "-X", "utf8", worker,
                "--formats", formats,
                "--ocr-langs", string.Join(",", _langs) })
            start.ArgumentList.Add(arg);
        if (_lookalikes.Checked) start.ArgumentList.Add("--lookalikes");
        if (_tatweel.Checked) start.ArgumentList.Add("--tatweel");
        if (_s.OutDir.Length > 0) {
            start.ArgumentList.Add("--out");
            start.ArgumentList.Add(_s.OutDir);
        }
        foreach (string path in _paths) start.ArgumentList.Add(path);
        // Mono starts the child from Arguments alone, split with shell-like double quotes.
        start.Arguments = string.Join(" ", start.ArgumentList.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));

        // The UI switches to the running state before launch; if launch fails, Finish restores it.
        _produced.Clear();
        _open.Visible = false;
        _bar.Visible = true;
        // One bar step per input file; "progress" events report the number done.
        _bar.Maximum = _paths.Count;
        _bar.Value = 0;
        _go.Text = Words.T("stop");
        _log.Items.Clear();

        try { _run = Process.Start(start); } catch (Exception ex) {
            Finish();
            Valnovik.Common.ValnovikDialogs.Note(this, Program.Product.DisplayName, Words.T("no_start"), ex.Message, TaskDialogIcon.Error);
            return;
        }
        // A null result from Process.Start is treated as a failed start.
        if (_run == null) { Finish(); return; }

        // Handlers capture this local copy, so they keep addressing this process after Finish
        // clears _run.
        Process run = _run;
        run.EnableRaisingEvents = true;
        // Runs on a pool thread. BeginInvoke queues each line to the UI thread in arrival order,
        // and it throws InvalidOperationException once the window handle is gone.
        run.OutputDataReceived += (_, e) => {
            string? data = e.Data;
            if (data != null) try { BeginInvoke(() => OnLine(run, data)); } catch (InvalidOperationException) { /* window closed */ }
        };
        run.ErrorDataReceived += (_, _) => { }; // python's own complaints are dropped
        // `Exited` fires on a pool thread, and can come before the last lines are read:
        // `WaitForExit()` waits for them. `Finish` runs on the UI thread, if the window is open.
        run.Exited += (_, _) => {
            // Exited and the output handler both run off the UI thread.
            run.WaitForExit();
            try { BeginInvoke(Finish); } catch (InvalidOperationException) { /* window closed */ }
        };
        run.BeginOutputReadLine();
        run.BeginErrorReadLine();
    }

    /// <summary>
    /// Runs on the UI thread, one worker output line at a time. Event names not listed in the
    /// switch are ignored. The cases read their own fields with GetProperty, which requires those
    /// fields to be present.
    /// </summary>
    private void OnLine(Process run, string line) {
        // Only JSON lines starting with '{' and holding an "event" are taken as events. Anything
        // else the worker or its tools print goes to the log as text.
        JsonDocument? doc = null;
        if (line.StartsWith('{')) try { doc = JsonDocument.Parse(line); } catch (JsonException) { }
        // Disposes the parsed document at the end of the method; when parsing failed, doc is null
        // and there is nothing to dispose.
        using var parsed = doc;
        if (doc == null || !doc.RootElement.TryGetProperty("event", out var ev)) {
            // A tool can print diagnostics; show them indented in the log.
            if (line.Trim().Length > 0) Log("   " + line.Trim());
            return;
        }
        var root = doc.RootElement;
        // "file" and "msg" fall back to "" when absent.
        string kind = ev.GetString() ?? "";
        string file = root.TryGetProperty("file", out var f) ? f.GetString() ?? "" : "";
        string msg = root.TryGetProperty("msg", out var m) ? m.GetString() ?? "" : "";
        switch (kind) {
            case "ocr":
                // Each page of the current file is numbered 1, 2, 3… because "status" reset the
                // counter to zero.
                Log(Words.T("page", ++_page));
                // The worker's id is echoed back by Answer so the reply can be matched to its
                // request.
                Answer(run, root.GetProperty("id").GetInt32(), root.GetProperty("image").GetString() ?? "");
                break;
            case "status":
                _page = 0;
                Log(Words.T("reading", file));
                break;
            case "stats":
                Log(Words.T("stats", root.GetProperty("pages").GetInt32(), root.GetProperty("blocks").GetInt32(),
                    root.GetProperty("chars").GetInt32(), root.GetProperty("arabic").GetInt32()));
                // Warns when the statistics report zero text blocks.
                if (root.GetProperty("blocks").GetInt32() == 0) Log(Words.T("no_text"));
                break;
            case "building":
                Log(root.GetProperty("fmt").GetString() == "idml" ? Words.T("build_idml") : Words.T("build_pptx"));
                break;
            case "ok":
                Log(Words.T("ok", file));
                // Only an array "out" value is read, and null entries are skipped.
                if (root.TryGetProperty("out", out var produced) && produced.ValueKind == JsonValueKind.Array)
                    foreach (var p in produced.EnumerateArray()) {
                        var path = p.GetString();
                        if (path != null) _produced.Add(path);
                    }
                break;
            case "err":
                Log(Words.T("err", file, msg));
                break;
            case "stopped":
                Log(Words.T("stopped"));
                break;
            case "progress":
                // Clamped to the file count; "done": 7 with 5 files sets the bar to 5.
                _bar.Value = Math.Min(_bar.Maximum, root.GetProperty("done").GetInt32());
                break;
            case "done":
                // Reports either "nothing produced" or the count of produced files for the whole
                // run.
                Log(_produced.Count == 0 ? Words.T("nothing") : Words.T("done", _produced.Count));
                break;
        }
    }

    /// <summary>Reads the page image off the UI thread and sends the lines back to the worker.</summary>
    private void Answer(Process run, int id, string image) {
        // Fire-and-forget, so a slow recognition doesn't block the UI thread or later output
        // lines. Each reply is one JSON line with the request id. On success it holds the lines
        // (text, fixed conf 1.0, x, y, w, h) and an empty error. On failure it holds no lines and
        // the exception message.
        _ = Task.Run(async () => {
            object reply;
            try {
                var lines = await WinOcr.ReadAsync(image, _langs).ConfigureAwait(false);
                reply = new { id, lines = lines.Select(l => new { text = l.Text, conf = 1.0, x = l.X, y = l.Y, w = l.W, h = l.H }), error = "" };
            } catch (Exception ex) {
                reply = new { id, lines = Array.Empty<object>(), error = ex.Message };
            }
            string json = JsonSerializer.Serialize(reply);
            // Write and flush happen under the same lock as Stop, so each JSON line goes out
            // whole. Write errors after the process has exited are ignored.
            lock (_stdin) try {
                run.StandardInput.WriteLine(json);
                run.StandardInput.Flush();
            } catch (Exception ex) when (ex is IOException or InvalidOperationException) { /* process gone */ }
        });
    }

    /// <summary>
    /// Asks the worker to stop with a "cancel" line instead of killing it. The button stays
    /// disabled until Finish runs after the process exits and re-enables it.
    /// </summary>
    private void Stop() {
        lock (_stdin) try {
            _run?.StandardInput.WriteLine("cancel");
            _run?.StandardInput.Flush();
        } catch (Exception ex) when (ex is IOException or InvalidOperationException) { }
        _go.Enabled = false;
        _go.Text = Words.T("stopping");
    }

    /// <summary>
    /// Called on exit, on a failed start and on a null start, so every path back to idle goes
    /// through it. Show appears only if something was produced.
    /// </summary>
    private void Finish() {
        _run?.Dispose();
        _run = null;
        _go.Enabled = true;
        _go.Text = Words.T("convert");
        _bar.Visible = false;
        _open.Visible = _produced.Count > 0;
    }

    private void ShowProduced() {
        // Does nothing before any file is produced.
        if (_produced.Count == 0) return;
        // Selects the last produced file in Explorer.
        Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{_produced[^1]}\"") { UseShellExecute = true });
    }

    /// <summary>
    /// Copies the checkbox states into _s so they survive a rebuild and are saved on closing.
    /// </summary>
    private void SaveChoices() {
        _s.Pptx = _pptx.Checked;
        _s.Idml = _idml.Checked;
        _s.Lookalikes = _lookalikes.Checked;
        _s.Tatweel = _tatweel.Checked;
    }

    /// <summary>
    /// Kill failures, for example a process that has already exited, are ignored.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e) {
        // The converter is killed so it does not outlive the window.
        if (_run != null) { try { _run.Kill(); } catch (Exception ex) when (ex is InvalidOperationException or Win32Exception) { } }
        SaveChoices();
        // Size is saved only in the normal state, so maximized or minimized sizes are not stored.
        if (WindowState == FormWindowState.Normal) {
            // Converts back to 96-DPI units. At 144 DPI, where the scale width is 144, a client
            // width of 1050 is saved as 1050 × 96 / 144 = 700.
            _s.Width = (int)Math.Round(ClientSize.Width * 96.0 / CurrentAutoScaleDimensions.Width);
            _s.Height = (int)Math.Round(ClientSize.Height * 96.0 / CurrentAutoScaleDimensions.Width);
        }
        // If saving the settings fails with an I/O or access error, the form still closes without
        // them.
        try { Program.Store.Save(_s); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        base.OnFormClosing(e);
    }
}
