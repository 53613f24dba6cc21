/*
 * Exercises the tray application end to end through its menu items, options form and timers, with
 * the desktop, wallpaper and registry effects observed through files named by environment
 * variables and through the registry. Each test gets a fresh TrayApp from the field initializer,
 * and Dispose stops both timers and frees the tray icon so no rotation or autosave tick from one
 * test fires into the next. Tests run one at a time because they share process-wide environment
 * variables, static Desktop state, the Data folder and persisted settings. Modal dialogs are
 * handled by WithDialog, and timer-driven effects are awaited with PumpUntil.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenElf.Tests
{
    /// <summary>
    /// Drives the program through its tray menu and options form, as Main joins them: each test
    /// starts a new TrayApp, which shows the first image at once.
    /// </summary>
    public class TrayAppTests : IDisposable
    {
        private readonly TrayApp app = new TrayApp();

        public void Dispose()
        {
            // Stopping both timers first keeps a pending tick from acting on an app whose tray
            // icon is already gone.
            app.tim.Stop();
            app.timAutoSave.Stop();
            // the tray icon; left to the finalizer it outlives the X connection
            ((NotifyIcon)typeof(TrayApp).GetField("ni", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance).GetValue(app)).Dispose();
        }

        /// <summary>
        /// Looks up a tray menu entry by its exact text in the menu that owns the Rotate item;
        /// First throws if no entry matches, so a renamed item fails the test at once.
        /// </summary>
        private ToolStripItem Item(string text)
        {
            return app.miRot.Owner.Items.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        /// <summary>
        /// Reduces the rotation list to bare file names, so assertions do not depend on the folder
        /// paths.
        /// </summary>
        private string[] Names()
        {
            return app.al.Cast<string>().Select(Path.GetFileName).ToArray();
        }

        /// <summary>
        /// A GUID name gives each call its own empty directory, so tests never see each other's
        /// files.
        /// </summary>
        private static string TempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// A file of the stand-in's, named by the environment variable that it reads.
        /// </summary>
        private static string StubFile(string variable, string text)
        {
            // The file is named after the variable itself, so each variable gets its own directory
            // and file.
            string file = Path.Combine(TempDir(), variable);
            // With null text the file is left absent, which lets a test observe whether the app
            // wrote it or reports that nothing exists.
            if (text != null) File.WriteAllText(file, text);
            // This is process-wide and persists after the test, which is why later tests set their
            // own value rather than relying on a default.
            Environment.SetEnvironmentVariable(variable, file);
            return file;
        }

        /// <summary>
        /// The Data folder next to the executable is where desktop layouts are written; "/" is
        /// appended because the tests build paths by plain concatenation.
        /// </summary>
        private static readonly string data = Path.GetDirectoryName(Application.ExecutablePath) + "/Data/";

        /// <summary>
        /// Polls for up to ten seconds, pumping the message queue between checks, because the
        /// Windows Forms timers only tick when messages are processed on this thread.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            // Checking once more after the loop turns a timeout into an assertion failure instead
            // of a silent pass.
            Assert.True(done());
        }

        /// <summary>
        /// Runs open, which shows a modal dialog, and check on that dialog, which it then closes.
        /// </summary>
        private static void WithDialog(Action open, Action<Form> check)
        {
            Exception failure = null;
            bool shown = false;
            // The timer must exist before open is called, since open blocks inside the dialog's
            // own modal loop and only that loop's message pumping can run the tick.
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // The last modal form in OpenForms is taken as the dialog just shown; until it
                // appears the tick returns and retries on the next 100 ms interval.
                Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dlg == null) return;
                t.Stop();
                shown = true;
                // An assertion thrown inside the tick would escape through the modal message loop,
                // so it is captured here and rethrown once open has returned.
                try { check(dlg); }
                catch (Exception ex) { failure = ex; }
                // Closing the dialog ends its modal loop, which is what lets open return at all.
                dlg.Close();
            };
            t.Start();
            open();
            t.Dispose();
            if (failure != null) throw failure;
            // If open never showed a modal form, it returned without any tick finding one, and
            // this assertion reports that.
            Assert.True(shown, "no dialog was shown");
        }

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern IntPtr FindWindowA(string cls, string name);
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern IntPtr FindWindowExA(IntPtr parent, int childAfter, string cls, string name);
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int GetWindowLongA(IntPtr hWnd, int index);
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int SendMessageA(IntPtr hWnd, int msg, int wParam, int lParam);
        /// <summary>
        /// The blocks still allocated in the stand-in's desktop process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int StubRemoteBlocks();

        /// <summary>
        /// The desktop's view, whose menu command toggles its list view's auto-arrange.
        /// </summary>
        private static IntPtr DefView()
        {
            // The shell view is looked up as a child of the Progman window.
            return FindWindowExA(FindWindowA("Progman", null), 0, "SHELLDLL_DefView", null);
        }

        private static bool AutoArrange()
        {
            // Reads a value from the desktop list view's window and tests a single bit; the tests
            // use it only as the auto-arrange state that saving must turn back on.
            return (GetWindowLongA(FindWindowExA(DefView(), 0, "SysListView32", null), -16) & 256) != 0;
        }

        private static void Click(CheckBox cb)
        {
            // CheckBox has no PerformClick, so the accessibility default action is used; it
            // toggles the box and raises Click, which is the event the form handles.
            cb.AccessibilityObject.DoDefaultAction();
        }

        [Fact]
        public void Start_ShowsTheMenuAndRotatesBothFoldersFromTheFirstImage()
        {
            // The empty text is the separator between Options and Exit.
            Assert.Equal(new[] { "Rotate", "Stop", "Only Elf", "Options", "", "Exit" },
                app.miRot.Owner.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.NotNull(app.miRot.Image);
            Assert.NotNull(app.miStop.Image);
            Assert.False(app.miRot.Enabled);
            Assert.True(app.miStop.Enabled);
            Assert.Equal(new[] { "img0.jpg", "img1.jpg", "elf1.jpg", "elf2.png" }, Names());
            Assert.Equal(app.al[0], app.curr);
            // Rotation starts with the default style Stretched before any option is touched.
            Assert.Equal(Style.Stretched, app.s);
            Assert.True(app.tim.Enabled);
            Assert.Equal(30000, app.tim.Interval);
            using (var advanced = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced"))
            {
                Assert.Equal(1, advanced.GetValue("ShowInfoTip"));
            }
        }
        [Fact]
        public void Rotation_AppliesEachImageStretchedInTurnThroughABmpCopyAndWraps()
        {
            // The wallpaper file is left absent so that applied stays false until the first image
            // has actually been set.
            string wallpaper = StubFile("STUB_WALLPAPER_FILE", null);
            using (var desktop = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
            {
                // Tiled values are written first so the later reads prove that the rotation itself
                // wrote the stretched values "2" and "0".
                desktop.SetValue("WallpaperStyle", "0");
                desktop.SetValue("TileWallpaper", "1");
            }
            // Each application of a wallpaper writes that image's path plus a newline into this
            // file.
            Func<string, bool> applied = path => File.Exists(wallpaper) && File.ReadAllText(wallpaper) == path + "\n";
            app.tim.Stop();
            // Stopping the startup timer and shortening the interval lets the test watch several
            // ticks within PumpUntil's ten seconds.
            app.interval = 1;
            app.startRot();
            PumpUntil(() => applied((string)app.al[0]));
            PumpUntil(() => applied((string)app.al[1]));
            using (var desktop = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                Assert.Equal("2", desktop.GetValue("WallpaperStyle"));
                Assert.Equal("0", desktop.GetValue("TileWallpaper"));
            }
            // Jumping the index to 2 makes the next tick apply elf2.png, the last of the four
            // images, so the one after it must wrap.
            app.index = 2;
            // elf2.png: this machine takes the Vista branch, which hands on a .bmp copy in Temp
            PumpUntil(() => applied(Path.GetDirectoryName(Application.ExecutablePath) + "\\Temp\\elf2.bmp"));
            Assert.Equal("elf2.png", Path.GetFileName(app.curr));
            // After elf2.png at position 3, the next tick wraps to position 0, so the wallpaper
            // returns to al[0] and the index reads 0.
            PumpUntil(() => applied((string)app.al[0]));
            Assert.Equal(0, app.index);
        }

        [Fact]
        public void Rotation_WithoutImagesShowsTheMessageAndLeavesItStopped()
        {
            string empty = TempDir();
            Item("Stop").PerformClick();
            // Pointing both folders at the same empty directory leaves nothing to rotate.
            app.winFol = empty;
            app.elfFol = empty;
            WithDialog(() => app.startRot(), dlg => Assert.Equal("ScreenElf", dlg.Text));
            Assert.True(app.miRot.Enabled);
            Assert.False(app.miStop.Enabled);
            Assert.False(app.tim.Enabled);
        }

        [Fact]
        public void StopAndRotate_StopTheTimerAndStartAgainFromTheFirstImage()
        {
            Item("Stop").PerformClick();
            Assert.False(app.tim.Enabled);
            Assert.True(app.miRot.Enabled);
            Assert.False(app.miStop.Enabled);
            // The index is moved off zero so the test can see that Rotate resets it rather than
            // resuming.
            app.index = 2;
            Item("Rotate").PerformClick();
            Assert.True(app.tim.Enabled);
            Assert.Equal(0, app.index);
            Assert.Equal(app.al[0], app.curr);
            Assert.False(app.miRot.Enabled);
            Assert.True(app.miStop.Enabled);
        }

        [Fact]
        public void OnlyElf_RestartsARunningRotationOnTheImagesFolderAloneAndBack()
        {
            // The rotation is running here, so toggling the mode reloads the list and restarts
            // from its first image.
            Item("Only Elf").PerformClick();
            Assert.True(app.onlyElf);
            Assert.True(app.miOnlyElf.Checked);
            Assert.Equal(new[] { "elf1.jpg", "elf2.png" }, Names());
            Assert.Equal(app.al[0], app.curr);
            Assert.True(app.tim.Enabled);
            Item("Only Elf").PerformClick();
            Assert.False(app.miOnlyElf.Checked);
            // Turning the mode off restores all four images from both folders.
            Assert.Equal(4, app.al.Count);
        }

        [Fact]
        public void OnlyElf_WhileStoppedOnlyKeepsTheModeForTheNextStart()
        {
            Item("Stop").PerformClick();
            Item("Only Elf").PerformClick();
            Assert.True(app.onlyElf);
            Assert.False(app.tim.Enabled);
            // While stopped, the list keeps its four images until the next Rotate rebuilds it.
            Assert.Equal(4, app.al.Count);
            Item("Rotate").PerformClick();
            Assert.Equal(new[] { "elf1.jpg", "elf2.png" }, Names());
        }

        [Fact]
        public void OnlyElf_WithAnEmptyImagesFolderShowsTheMessageAndForcesTheModeOff()
        {
            Item("Only Elf").PerformClick();
            // With an empty folder, turning the mode back on finds no images, shows the message
            // and leaves the previous list in place.
            app.elfFol = TempDir();
            WithDialog(() => Item("Only Elf").PerformClick(), dlg => Assert.Equal("ScreenElf", dlg.Text));
            Assert.False(app.onlyElf);
            Assert.False(app.miOnlyElf.Checked);
            Assert.Equal(new[] { "elf1.jpg", "elf2.png" }, Names());
        }

        [Fact]
        public void Options_ShowsTheStateOnceAndItsControlsDoTheMenusJobs()
        {
            WithDialog(() => Item("Options").PerformClick(), dlg =>
            {
                frmMain f = Assert.IsType<frmMain>(dlg);
                Assert.Same(f, app.f);
                // Choosing Options again while the form is open must not create a second form,
                // which the single-match assertion checks.
                Item("Options").PerformClick();
                Assert.Single(Application.OpenForms.Cast<Form>(), o => o.Name == "frmMain");
                Assert.Equal("img0.jpg", f.lblCur.Text);
                Assert.False(f.btnRotate.Enabled);
                Assert.True(f.btnStop.Enabled);
                Assert.False(f.cbOS.Checked);
                Assert.True(f.rbStr.Checked);

                f.btnStop.PerformClick();
                Assert.False(app.tim.Enabled);
                Assert.True(f.btnRotate.Enabled);
                Assert.False(f.btnStop.Enabled);
                Assert.True(app.miRot.Enabled);
                f.btnRotate.PerformClick();
                Assert.True(app.tim.Enabled);
                Assert.False(f.btnRotate.Enabled);

                Click(f.cbOS);
                Assert.True(app.onlyElf);
                Assert.True(f.cbOS.Checked);
                Assert.True(app.miOnlyElf.Checked);
                // Turning on Only Elf from the form restarts rotation on the images folder, so the
                // label shows its first file.
                Assert.Equal("elf1.jpg", f.lblCur.Text);
                Item("Only Elf").PerformClick();
                Assert.False(f.cbOS.Checked);
            });
        }

        [Fact]
        public void Autosave_IsSetFromTheOptionsReadAtStartAndSavedAtExit()
        {
            WithDialog(() => Item("Options").PerformClick(), dlg =>
            {
                CheckBox cb = dlg.Controls.Find("cbAutosave", true).OfType<CheckBox>().Single();
                // Three clicks toggle the setting on, off and on, checking at each step that the
                // autosave timer follows it and leaving it on for the second TrayApp to read.
                Click(cb);
                Assert.True(Properties.Settings.Default.Autosave);
                Assert.True(app.timAutoSave.Enabled);
                Click(cb);
                Assert.False(Properties.Settings.Default.Autosave);
                Assert.False(app.timAutoSave.Enabled);
                Click(cb);
            });
            // A new TrayApp reads the persisted setting at start, so its autosave timer comes up
            // running.
            var second = new TrayApp();
            Assert.True(second.timAutoSave.Enabled);
            second.tim.Stop();
            second.timAutoSave.Stop();
            // as in Main, the message loop returns once Exit has been chosen
            Item("Exit").PerformClick();
            // Exit ends the message loop, so Run returns; the settings are saved on that path.
            Application.Run();
            // Clearing the in-memory value and reloading shows the stored value came from disk,
            // proving Exit saved it; the value is then reset and saved so later tests start with
            // autosave off.
            Properties.Settings.Default.Autosave = false;
            Properties.Settings.Default.Reload();
            Assert.True(Properties.Settings.Default.Autosave);
            Properties.Settings.Default.Autosave = false;
            Properties.Settings.Default.Save();
        }

        [Fact]
        public void Desktop_OptionsSaveTheIconLayoutAndRestoreItByLabel()
        {
            // Each line holds x, y and a label; labels may contain spaces, as "B b" does.
            string icons = StubFile("STUB_DESKTOP_FILE", "10 10 A\n30 -20 B b\n50 50 C\n");
            // If the check reads auto-arrange as off, the view's menu command toggles it on, so
            // saving starts from an arranged desktop.
            if (!AutoArrange()) SendMessageA(DefView(), 273, 28737, 0);
            // The count is compared after saving to show that saving frees every block it
            // allocated in the desktop process.
            int blocks = StubRemoteBlocks();
            WithDialog(() => Item("Options").PerformClick(), dlg =>
            {
                ((Button)dlg.Controls.Find("btnSave", true)[0]).PerformClick();
                Assert.True(AutoArrange());
                Assert.Equal(blocks, StubRemoteBlocks());
                Assert.Equal(new[] { "A", "B b", "C" }, File.ReadAllLines(data + "Items.txt"));
                Assert.Equal(new[] { "10", "30", "50" }, File.ReadAllLines(data + "CoordsX.txt"));
                Assert.Equal(new[] { "10", "-20", "50" }, File.ReadAllLines(data + "CoordsY.txt"));
                // The new layout reorders icons, moves them and adds D, which has no saved
                // position.
                File.WriteAllText(icons, "0 0 C\n99 99 A\n5 5 D\n7 7 B b\n");
                ((Button)dlg.Controls.Find("btnRestore", true)[0]).PerformClick();
            });
            // Restoring matches icons by label: C, A and B b get their saved coordinates, D keeps
            // its own, and the line order is unchanged.
            Assert.Equal(new[] { "50 50 C", "10 10 A", "5 5 D", "30 -20 B b" }, File.ReadAllLines(icons));
        }

        [Fact]
        public void Desktop_AutosaveSavesTheLayoutOnItsTimer()
        {
            StubFile("STUB_DESKTOP_FILE", "1 2 E\n");
            File.Delete(data + "Items.txt");
            // A 100 ms interval makes the hourly autosave tick within PumpUntil's limit.
            app.timAutoSave.Interval = 100;
            app.timAutoSave.Start();
            PumpUntil(() => File.Exists(data + "Items.txt"));
            Assert.Equal(new[] { "E" }, File.ReadAllLines(data + "Items.txt"));
        }

        [Fact]
        public void Desktop_WithoutListViewIconsOrSavedLayoutLeavesEverythingAsItIs()
        {
            StubFile("STUB_DESKTOP_FILE", null);
            // With no icon file there are no icons to read, so both calls report failure.
            Assert.False(Desktop.SaveDesktop());
            Assert.False(Desktop.RestoreDesktop());

            File.WriteAllText(data + "Items.txt", "kept\n");
            // An empty icon file means an empty list view, which must not overwrite the layout
            // already saved.
            StubFile("STUB_DESKTOP_FILE", "");
            Assert.False(Desktop.SaveDesktop());
            Assert.False(Desktop.RestoreDesktop());
            Assert.Equal("kept\n", File.ReadAllText(data + "Items.txt"));

            // nothing saved yet, as in a new process
            File.Delete(data + "Items.txt");
            // Clearing the static saved state and the file reproduces a fresh process with nothing
            // to restore.
            Desktop.m_Items = null;
            Desktop.m_OriginalPoint = null;
            string icons = StubFile("STUB_DESKTOP_FILE", "3 4 F\n");
            Assert.False(Desktop.RestoreDesktop());
            // Restore fails and leaves the icon file exactly as it was.
            Assert.Equal("3 4 F\n", File.ReadAllText(icons));
        }
    }
}
