/*
 * A single window checks a user's arcade dump folder and firmware, then builds the game from it.
 * It unpacks an embedded zip of tools into a hidden staging folder next to the install location
 * and runs a bundled Python script there. When the script succeeds, it moves the built app folder
 * to the destination and can add a desktop shortcut. UI handlers set the shared busy and checking
 * flags, disable buttons and checkboxes, and hand slow work to Task.Run. Worker code reports back
 * through Progress, which hops onto the UI thread with BeginInvoke. Once an install succeeds, the
 * game path turns the Install button into a launcher.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

sealed class Setup : Form {
	[DllImport("user32.dll")] static extern bool SetProcessDPIAware();
	static Color navy = Color.FromArgb(7, 18, 35),cyan = Color.FromArgb(72, 217, 255),muted = Color.FromArgb(160, 188, 212),field = Color.FromArgb(17, 38, 61),accent = Color.FromArgb(255, 66, 85),blue = Color.FromArgb(0, 104, 168);
	Image badge; TextBox source,destination; Button install,selectBios,logButton; Label status;
	CheckBox shortcut; Panel track,bar;
	string bios = "",log = "",game = "";
	bool busy = false;
	/// <summary>
	/// Scale factor set once in the constructor; layout numbers throughout are written for zoom 1
	/// and multiplied by it through S, Box and Face.
	/// </summary>
	float zoom;
	Button updates; Updates.Offer latest; bool checking = false;
	/// <summary>
	/// Uses Math.Round's default to-even rounding: at zoom 1.25, S(42) is 52.5, which gives 52,
	/// while S(46) is 57.5, which gives 58.
	/// </summary>
	int S(int x) { return (int)Math.Round(x * zoom); }
	Rectangle Box(int x, int y, int w, int h) { return new Rectangle(S(x), S(y), S(w), S(h)); }
	/// <summary>
	/// Sizes are in pixels, so the font scales with zoom rather than with system DPI; Face(14) at
	/// zoom 1.5 is a 21-pixel font.
	/// </summary>
	Font Face(float size, bool bold = false) { return new Font("Segoe UI", size * zoom, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel); }
	Label Caption(string text, int x, int y, int w, int h, int size, Color color, bool bold = false) {
		Label l = new Label { Text = text, UseMnemonic = false, Bounds = Box(x, y, w, h), ForeColor = color, Font = Face(size, bold), BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft }; Controls.Add(l); return l;
	}
	Button ActionButton(string text, int x, int y, int w, int h, Color bg, EventHandler click) {
		Button b = new Button { Text = text, FlatStyle = FlatStyle.Flat, Bounds = Box(x, y, w, h), ForeColor = Color.White, Font = Face(14, true), BackColor = bg, Cursor = Cursors.Hand };
		b.FlatAppearance.BorderSize = 0; b.FlatAppearance.MouseOverBackColor = Color.FromArgb(17, 117, 174); b.Click += click; Controls.Add(b); return b;
	}
	TextBox PathBox(int y, string label) {
		Panel panel = new Panel { Bounds = Box(34, y, 422, 42), BackColor = field }; TextBox tb = new TextBox { BorderStyle = BorderStyle.None, Font = Face(15), ForeColor = Color.White, BackColor = field, Bounds = Box(12, 10, 398, 24), AccessibleName = label }; panel.Controls.Add(tb); Controls.Add(panel);
		// The source comparison runs at click time, after the constructor has assigned source, so
		// only the install-location dialog offers a new-folder button.
		ActionButton("Browse…", 466, y, 108, 42, Color.FromArgb(28, 66, 101), delegate { using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = label, ShowNewFolderButton = tb != source, SelectedPath = Directory.Exists(tb.Text) ? tb.Text : "" }) if (dialog.ShowDialog(this) == DialogResult.OK) tb.Text = dialog.SelectedPath; });
		return tb;
	}
	/// <summary>
	/// ScaleTransform lets the header be drawn in unscaled units, while child controls get their
	/// scaled bounds from Box.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e) {
		base.OnPaint(e); Graphics g = e.Graphics;
		g.ScaleTransform(zoom, zoom);
		g.SmoothingMode = SmoothingMode.AntiAlias;
		using (LinearGradientBrush b = new LinearGradientBrush(new Point(0, 0), new Point(610, 80), Color.FromArgb(11, 42, 76), navy)) g.FillRectangle(b, 0, 0, 610, 108);
		using (SolidBrush cb = new SolidBrush(cyan)) g.FillRectangle(cb, 0, 0, 610, 3);
		// The clip keeps the decorative arcs inside the 108-unit header band, and Restore removes
		// it before the badge and text are drawn.
		GraphicsState old = g.Save(); g.SetClip(new Rectangle(0, 0, 610, 108));
		// Every arc grows by 20 and shifts up-left by 10, so all four share the centre (569, 48):
		// for i = 0 that is 449 + 240/2 and -72 + 240/2.
		using (Pen p = new Pen(Color.FromArgb(20, 66, 103))) for (int i = 0; i < 4; i++) g.DrawArc(p, 449 - i * 10, -72 - i * 10, 240 + i * 20, 240 + i * 20, 108, 155);
		g.Restore(old);
		g.DrawImage(badge, new Rectangle(32, 23, 66, 66));
		using (Font font = new Font("Arial", 30, FontStyle.Italic | FontStyle.Bold, GraphicsUnit.Pixel))
			g.DrawString("TIME CRISIS 4", font, Brushes.White, 110, 24);
		using (Font font = new Font("Segoe UI", 12, FontStyle.Bold, GraphicsUnit.Pixel))
		using (SolidBrush sub = new SolidBrush(cyan))
			g.DrawString("W I N D O W S     /     S E T U P", font, sub, 114, 64);
		// Three parallel strokes 11 units apart; only the first uses the accent colour.
		for (int i = 0; i < 3; i++) using (Pen slant = new Pen(i == 0 ? accent : cyan, 5f)) g.DrawLine(slant, 539 + 11 * i, 68, 547 + 11 * i, 43);
		using (Pen footer = new Pen(Color.FromArgb(37, 67, 96))) g.DrawLine(footer, 34, 398, 574, 398);
	}
	Setup() {
		// Takes the smaller of the DPI factor and the factor that fits the 610 by 535 layout on
		// screen. At 144 DPI the DPI factor is 1.5. On a 720-pixel-high working area the fit
		// factor is 660/535 ≈ 1.23, so that smaller value wins.
		using (Graphics dpi = CreateGraphics()) zoom = Math.Min(dpi.DpiX / 96f, Math.Min((Screen.PrimaryScreen.WorkingArea.Height - 60) / 535f, (Screen.PrimaryScreen.WorkingArea.Width - 30) / 610f));
		// Automatic scaling is off because every bound and font is already multiplied by zoom;
		// both together would scale twice.
		AutoScaleMode = AutoScaleMode.None; DoubleBuffered = true;
		StartPosition = FormStartPosition.CenterScreen; FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false; BackColor = navy; ForeColor = Color.White; ClientSize = new Size(S(608), S(530)); Text = "Time Crisis 4  ·  Setup (64-bit)   /   v" + Updates.Build;
		using (Stream icon = Assembly.GetExecutingAssembly().GetManifestResourceStream("emblem")) {
			Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("emblem"), 32, 32);
			// Reads the icon resource's header: the image count is at offset 4, and 16-byte
			// directory entries start at offset 6. Offset 6 + 16*(count-1) + 8 is the last entry's
			// byte size, followed by its data offset, so the last image's bytes are read.
			using (BinaryReader resource = new BinaryReader(icon)) { icon.Position = 4; int count = resource.ReadUInt16(); icon.Position = 6 + 16 * (count - 1) + 8; int size = resource.ReadInt32(); icon.Position = resource.ReadUInt32();
				// Copied into a new Bitmap because an image from Image.FromStream needs its stream
				// kept open, and the memory stream is disposed here.
				using (MemoryStream memory = new MemoryStream(resource.ReadBytes(size))) using (Image png = Image.FromStream(memory)) badge = new Bitmap(png); }
		}
		Caption("Arcade dump", 32, 127, 320, 26, 17, Color.White, true);
		Caption("Choose the folder with your TSF1-HA .chd and A49 card (.ps2 or .ic002).", 32, 154, 550, 22, 14, muted);
		source = PathBox(185, "Choose your arcade dump folder");
		// bios stays empty unless a file is chosen; Install then looks for a firmware file in the
		// dump folder or its bios subfolder instead.
		selectBios = ActionButton("Choose BIOS…", 34, 234, 140, 31, navy, delegate { using (OpenFileDialog dialog = new OpenFileDialog { Title = "Choose System 256 BIOS", Filter = "System 256 BIOS|*.8g;*.zip|All files|*.*" }) if (dialog.ShowDialog(this) == DialogResult.OK) { bios = dialog.FileName; selectBios.Text = "Change BIOS…"; status.Text = "BIOS selected   /   " + Path.GetFileName(bios); } }); selectBios.ForeColor = cyan; selectBios.FlatAppearance.MouseOverBackColor = field;
		Caption("Or place r27v1602f.8g or sys256.zip in the dump folder.", 182, 234, 395, 31, 13, muted);
		Caption("Install location", 32, 275, 420, 26, 17, Color.White, true);
		destination = PathBox(309, "Choose an empty installation folder");
		destination.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Games", "Time Crisis 4");
		shortcut = new CheckBox { Bounds = Box(34, 357, 450, 31), Text = "  Create a desktop shortcut", Checked = true, Font = Face(14), ForeColor = Color.White };
		Controls.Add(shortcut);
		status = Caption("Setup builds the game locally. Allow 5 GB of free space.", 32, 401, 550, 44, 14, muted);
		track = new Panel { Bounds = Box(34, 448, 540, 3), BackColor = field }; bar = new Panel { BackColor = cyan, Bounds = Box(0, 0, 0, 3) }; track.Controls.Add(bar); Controls.Add(track);
		// log is only set by Start, and this button is shown only after a failure once a log file
		// exists.
		logButton = ActionButton("Open log", 34, 464, 108, 44, field, delegate { Process.Start("notepad.exe", "\"" + log + "\""); }); logButton.Visible = false;
		install = ActionButton("Install", 390, 464, 184, 44, blue, Start);
		updates = ActionButton("", 150, 464, 230, 44, field, UpdateClick);
		updates.Font = Face(13, true);
		RefreshUpdate();
		// Runs the first check after the window appears, as a non-manual check, so nothing pops up
		// when no newer version is found.
		Shown += delegate { CheckUpdate(false); };
		AcceptButton = install;
		// Blocks only user-initiated closing while work runs; closes for other reasons, such as
		// Windows shutting down, are not cancelled.
		FormClosing += delegate(object s, FormClosingEventArgs e) { if (busy && e.CloseReason == CloseReason.UserClosing) e.Cancel = true; };
	}
	void RefreshUpdate() {
		updates.Enabled = !busy && !checking;
		updates.Text = checking ? "Checking…" : latest == null ? "v" + Updates.Build + "   /   Check for updates" : "Download v" + latest.Version;
		updates.ForeColor = latest == null ? cyan : Color.White; updates.BackColor = latest == null ? field : blue;
	}
	/// <summary>
	/// latest stays null when no newer version is offered or the check throws. A
	/// FileNotFoundException's own message is kept for display. The box appears only for manual
	/// checks and is skipped if the form was disposed during the await.
	/// </summary>
	async void CheckUpdate(bool manual) {
		if (busy || checking) return; checking = true; RefreshUpdate(); string message = "This setup is up to date.";
		try { latest = await Task.Run(delegate { return Updates.Check(Updates.SetupName); }); } catch (FileNotFoundException ex) { message = ex.Message; } catch (Exception) { message = "Could not check for updates. You can still install this version."; }
		checking = false; if (IsDisposed || Disposing) return; RefreshUpdate(); if (manual && !busy && latest == null) MessageBox.Show(this, message, "Time Crisis 4");
	}
	async void UpdateClick(object sender, EventArgs e) {
		// With no offer, a click starts a manual check. Otherwise the offer is copied to a local,
		// so the download uses the version shown even if latest changes later.
		if (busy || checking) return; if (latest == null) { CheckUpdate(true); return; } Updates.Offer offer = latest;
		string dest; using (SaveFileDialog save = new SaveFileDialog { Title = "Save the new setup, then run it to install version " + offer.Version, FileName = "Time-Crisis-4-Windows-Setup-v" + offer.Version + ".exe", Filter = "Windows setup (*.exe)|*.exe", OverwritePrompt = false }) { if (save.ShowDialog(this) != DialogResult.OK) return; dest = save.FileName; }
		// OverwritePrompt is off, so existing files are refused here, along with names not ending
		// in .exe.
		if (File.Exists(dest) || !dest.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) { MessageBox.Show(this, "Choose a new .exe file name.", "Time Crisis 4"); return; }
		busy = true; foreach (Control c in Controls) if (c is Button || c is CheckBox) c.Enabled = false; status.ForeColor = muted; updates.Text = "Downloading…";
		// Downloads to a uniquely named .part file opened with CreateNew. partial is set once the
		// file exists, so the finally deletes the partial file if Download or Move throws. It is
		// cleared after the move so the finished file is kept. Progress is called from the worker
		// thread.
		try { await Task.Run(delegate { string temp = dest + "." + Guid.NewGuid().ToString("N") + ".part"; bool partial = false; try { using (FileStream stream = new FileStream(temp, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None)) { partial = true; Updates.Download(offer, stream, delegate(int n) { Progress(n, "Downloading setup for v" + offer.Version + "   /   " + n + "%"); }); } File.Move(temp, dest); partial = false; } finally { if (partial) File.Delete(temp); } }); status.Text = "Download verified. Run the new setup to install v" + offer.Version + "."; status.ForeColor = cyan; MessageBox.Show(this, "Download verified. Close this window and run the new setup.\n\n" + dest, "Time Crisis 4"); }
		catch (Exception) { bar.Width = 0; status.Text = "Download or verification failed. Check your connection and save location."; }
		finally { busy = false; foreach (Control c in Controls) if (c is Button || c is CheckBox) c.Enabled = true; RefreshUpdate(); }
	}
	/// <summary>
	/// Wraps a path for a command line and doubles a trailing backslash so it does not escape the
	/// closing quote; C:\dump\ becomes "C:\dump\\". Paths containing a quote are refused.
	/// </summary>
	static string Quoted(string path) { if (path.Contains("\"")) throw new ArgumentException("Check the selected path."); return "\"" + path + (path.EndsWith("\\") ? "\\" : "") + "\""; }
	static void Unpack(string stage, Action<int, string> report) {
		// The trailing separator stops a sibling folder such as stage2 from passing the StartsWith
		// test against stage.
		string prefix = Path.GetFullPath(stage) + Path.DirectorySeparatorChar;
		using (Stream package = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload"))
		using (ZipArchive zip = new ZipArchive(package, ZipArchiveMode.Read)) {
			int done = 0;
			foreach (ZipArchiveEntry item in zip.Entries) {
				string path = Path.GetFullPath(Path.Combine(stage, item.FullName));
				// Any entry whose resolved path leaves the staging folder, or whose name contains
				// a colon, aborts the whole unpack.
				if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || item.FullName.Contains(":")) throw new InvalidDataException("Invalid package path.");
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// CreateNew makes a second entry with the same path throw rather than overwrite
				// the first.
				using (Stream source = item.Open(), destination = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None)) source.CopyTo(destination);
				// Reports every 400 entries, mapped onto 2 to 12 percent; 800 of 4000 entries
				// gives 2 + 10*800/4000 = 4.
				if (++done % 400 == 0) report(2 + 10 * done / zip.Entries.Count, "Preparing local tools");
			}
		}
	}
	static void Build(string dir, string input, string dest, string firmware, string logFile, Action<int, string> report) {
		// Expects the payload to unpack into app and build subfolders of the staging directory.
		string app = Path.Combine(dir, "app"), build = Path.Combine(dir, "build"); report(2, "Preparing local tools"); Unpack(dir, report);
		// The Python flags ignore PYTHON* environment variables, skip the user site folder and
		// suppress .pyc writing. prepare.py is found relative to the build working directory. The
		// firmware argument is added only when a BIOS file was chosen.
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(app, "python\\python.exe"), "-E -s -B prepare.py " + Quoted(input) + (firmware.Length > 0 ? " " + Quoted(firmware) : ""));
		info.UseShellExecute = false; info.WorkingDirectory = build; info.CreateNoWindow = true; info.RedirectStandardOutput = info.RedirectStandardError = true; info.StandardOutputEncoding = info.StandardErrorEncoding = Encoding.UTF8;
		using (Process process = Process.Start(info))
		using (StreamWriter writer = new StreamWriter(logFile, true)) {
			// stderr is drained asynchronously while stdout is read line by line, so neither pipe
			// can fill and stall the child process.
			writer.AutoFlush = true; Task<string> error = process.StandardError.ReadToEndAsync(); string line; string detail = null;
			// Every stdout line goes to the log. "ERROR|text" keeps the latest error text, and
			// "45|Converting" reports 45 percent with that message. Lines without a leading number
			// stay in the log only.
			while ((line = process.StandardOutput.ReadLine()) != null) {
				writer.WriteLine(line); int split = line.IndexOf('|');
				if (line.StartsWith("ERROR|")) detail = line.Substring(6);
				else if (split > 0 && int.TryParse(line.Substring(0, split), out int p)) report(p, line.Substring(split + 1));
			}
			// stderr is logged only after exit. A nonzero exit code throws with the last ERROR
			// text, or a generic message when there was none.
			process.WaitForExit(); writer.WriteLine(error.Result); if (process.ExitCode != 0) throw new IOException(detail ?? "Setup could not finish. Open the log for details.");
		}
		// An existing destination can only be an empty folder here, so the non-recursive delete
		// clears the way for moving the built app folder into place.
		report(98, "Finishing installation"); if (Directory.Exists(dest)) Directory.Delete(dest, false); Directory.Move(app, dest);
	}
	static void Install(string input, string dest, string firmware, string logFile, Action<int, string> report) {
		// The dump folder must hold at least one .chd file and a card file: any .ps2, or one of
		// two exact .ic002 names, compared case-insensitively.
		if (!Directory.Exists(input) || (!Directory.EnumerateFiles(input).Any(p => { string f = Path.GetFileName(p).ToLowerInvariant(); return f.EndsWith(".ps2", StringComparison.Ordinal) || f == "tsf1002-na-a.ic002" || f == "tsf1001-na-a.ic002"; }) || !Directory.EnumerateFiles(input, "*.chd").Any())) throw new IOException("Choose a folder containing a .chd disk and an A49 .ps2 or supported .ic002 card.");
		// Checked only when no BIOS file was chosen; the dump folder and its bios subfolder are
		// searched for three accepted file names.
		if (firmware == "" && !new[] { input, Path.Combine(input, "bios") }.Any(f => Directory.Exists(f) && Directory.EnumerateFiles(f).Any(p => new[] { "r27v1602f.8g", "sys256.zip", "system256.zip" }.Contains(Path.GetFileName(p).ToLowerInvariant())))) throw new IOException("Choose BIOS to locate r27v1602f.8g or sys256.zip.");
		// The destination needs a parent and must not be a file. If it already exists, it must be
		// empty and not a reparse point.
		DirectoryInfo parent = Directory.GetParent(dest); if (parent == null || File.Exists(dest) || (Directory.Exists(dest) && (Directory.EnumerateFileSystemEntries(dest).Any() || (File.GetAttributes(dest) & FileAttributes.ReparsePoint) != 0))) throw new IOException("Choose a new or empty installation folder to protect your files.");
		if (dest.Length > 105 || !Path.IsPathRooted(dest)) throw new IOException("Choose a shorter installation path on a local drive.");
		// Requires 5,000,000,000 bytes free on the destination's root drive.
		if (new DriveInfo(Path.GetPathRoot(dest)).AvailableFreeSpace < 5000000000L) throw new IOException("Allow 5 GB of free space on the installation drive.");
		// The staging folder sits in the destination's parent, so the final Directory.Move stays
		// on one volume; its name is .tc4- plus 12 hex characters.
		parent.Create(); string dir = Path.Combine(parent.FullName, ".tc4-" + Guid.NewGuid().ToString("N").Substring(0, 12)); Directory.CreateDirectory(dir);
		try { Build(dir, input, dest, firmware, logFile, report); }
		finally { report(99, "Removing temporary build files"); try { Directory.Delete(dir, true); } catch (Exception ex) { File.AppendAllText(logFile, "Clean-up: " + ex.Message + Environment.NewLine); } }
	}
	/// <summary>
	/// Creates the shortcut through late-bound calls to the WScript.Shell COM object. An existing
	/// shortcut with the same name is refused, not replaced.
	/// </summary>
	static void Shortcut(string target) {
		string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Time Crisis 4.lnk");
		if (File.Exists(path)) throw new IOException("A desktop shortcut already exists.");
		object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")); object link = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
		Action<string, object> set = delegate(string name, object value) { link.GetType().InvokeMember(name, BindingFlags.SetProperty, null, link, new[] { value }); };
		set("TargetPath", target); set("WorkingDirectory", Path.GetDirectoryName(target)); set("IconLocation", target + ",0");
		link.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
	}
	/// <summary>
	/// Called from worker threads, so the update is queued onto the UI thread. The bar width is a
	/// share of the track; 45 percent of a 540-pixel track is 243.
	/// </summary>
	void Progress(int n, string msg) { BeginInvoke(new Action(delegate { bar.Width = track.Width * n / 100; status.Text = msg; })); }
	/// <summary>
	/// Start has two roles. Before success it installs; on failure it appends the exception to the
	/// log and reveals the log button if the log file exists. After success, game is set and the
	/// same button launches the game.
	/// </summary>
	async void Start(object sender, EventArgs e) {
		if (busy) return;
		// Launches with the game folder as working directory and closes setup; a launch error only
		// updates the status text.
		if (game != "") { try { Process.Start(new ProcessStartInfo(game) { WorkingDirectory = Path.GetDirectoryName(game) }); Close(); } catch (Exception ex) { status.Text = ex.Message; } return; }
		busy = true; foreach (Control c in Controls) if (c is Button || c is CheckBox) c.Enabled = false; source.ReadOnly = destination.ReadOnly = true; install.Text = "Installing…"; status.ForeColor = muted; logButton.Visible = false;
		try {
			string input = source.Text.Trim(), dest = destination.Text.Trim(); if (input == "" || dest == "") throw new IOException("Choose the dump and installation folders.");
			// Trimming backslashes turns a drive root like D:\ into D:, which the next test
			// rejects. Each run writes a new log file in the temp folder with a random name.
			input = Path.GetFullPath(input); dest = Path.GetFullPath(dest).TrimEnd('\\'); if (dest.Length < 3 || dest.EndsWith(":")) throw new IOException("Choose a folder below the drive root."); log = Path.Combine(Path.GetTempPath(), "TC4-Setup-" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".log"); File.WriteAllText(log, "Time Crisis 4 Setup " + DateTime.Now + Environment.NewLine);
			// bios is read on the worker thread when Install runs, but the buttons that change it
			// are disabled by then.
			await Task.Run(delegate { Install(input, dest, bios, log, Progress); });
			game = Path.Combine(dest, "Play Time Crisis 4.exe"); status.Text = "Installation complete. Your original files are unchanged."; status.ForeColor = cyan; bar.Width = track.Width;
			// A shortcut failure leaves the install counted as successful and only changes the
			// status text.
			if (shortcut.Checked) try { Shortcut(game); } catch (Exception) { status.Text = "Installed. No new shortcut was created. Launch from the installation folder."; }
		}
		catch (Exception ex) { status.Text = ex.Message; status.ForeColor = Color.FromArgb(255, 154, 160); bar.Width = 0; if (File.Exists(log)) { File.AppendAllText(log, ex.ToString()); logButton.Visible = true; } }
		finally { busy = false; if (game == "") { foreach (Control c in Controls) if (c is Button || c is CheckBox) c.Enabled = true; source.ReadOnly = destination.ReadOnly = false; } RefreshUpdate(); install.Enabled = true; install.Text = game == "" ? "Install" : "Launch"; }
	}
	/// <summary>
	/// DPI awareness is set before the window is created, so the DpiX read in the constructor
	/// reflects the real screen DPI.
	/// </summary>
	[STAThread] static int Main(string[] args) { SetProcessDPIAware(); Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); using (Setup window = new Setup()) Application.Run(window); return 0; }
}
