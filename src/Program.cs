using System;
using System.Windows.Forms;

namespace ScreenElf
{
    /// <summary>
    /// This program lets you rotate your desktop backdrop.
    /// It also adds extra images to the rotation apart from the Windows images.
    /// It is a tray icon utility that shows up in the systray at startup.
    /// It is written in C#, the .net language to be on the compiler safe side.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool isNew;
            // A named mutex that this process owns keeps a second copy from running within the
            // same session.
            System.Threading.Mutex m = new System.Threading.Mutex(true, "Local\\ScreenElf45654655", out isNew);
            if (!isNew)
            {
                MessageBox.Show("Application is already running.", "ScreenElf", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;// ends the application
            }

            Application.SetCompatibleTextRenderingDefault(false);
            // The instance is kept alive by its event handlers and timers. The message loop runs
            // without a main form, so only Application.Exit ends it.
            new TrayApp();
            Application.Run();

            // This keeps the mutex reachable until Run returns. Without it the mutex could be
            // collected early and a second copy could start.
            GC.KeepAlive(m);
        }
    }

    public class TrayApp
    {
        private System.Windows.Forms.NotifyIcon ni;

        internal string winFol
             = Environment.GetEnvironmentVariable("SystemRoot") + @"\Web\Wallpaper";

        internal string elfFol = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\Images";

        private System.Windows.Forms.ContextMenuStrip cm;

        internal string filePath;

        internal System.Windows.Forms.Timer tim = new System.Windows.Forms.Timer();
        internal System.Windows.Forms.Timer timAutoSave = new System.Windows.Forms.Timer();

        /// <summary>
        /// The rotation period in seconds. startRot multiplies it by 1000 for the timer.
        /// </summary>
        internal int interval = 30;

        internal string curr;

        private Microsoft.Win32.RegistryKey rkWallPaper;

        internal Style s;
        internal frmMain f;

        private System.ComponentModel.BackgroundWorker bw
             = new System.ComponentModel.BackgroundWorker();

        internal System.Collections.ArrayList al;

        internal bool onlyElf;

        /// <summary>
        /// The index into al of the image currently shown. tim_Tick advances it and wraps it back
        /// to 0.
        /// </summary>
        internal int index;

        internal System.Windows.Forms.ToolStripMenuItem miRot;

        internal System.Windows.Forms.ToolStripMenuItem miStop;

        internal System.Windows.Forms.ToolStripMenuItem miOnlyElf;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction,
            int uParam, string lpvParam, int fuWinIni);

        public TrayApp()
        {//constructor
            ni = new NotifyIcon();

            ni.Icon = new System.Drawing.Icon(Application.StartupPath + @"\iconElf.ico");
            ni.Visible = true;
            ni.Text = "ScreenElf from Brightfield Software";

            ni.BalloonTipClicked += new EventHandler(ni_BalloonTipClicked);

            cm = new ContextMenuStrip();
            // rotation menu item
            miRot = new ToolStripMenuItem("Rotate");
            miRot.Image = Properties.Resources.Start.ToBitmap();
            miRot.Click += new EventHandler(miRot_Click);
            cm.Items.Add(miRot);
            // stop menu item
            miStop = new ToolStripMenuItem("Stop");
            miStop.Image = Properties.Resources.Stop.ToBitmap();
            miStop.Click += new EventHandler(miStop_Click);
            cm.Items.Add(miStop);
            // Only elf menu item
            miOnlyElf = new ToolStripMenuItem("Only Elf");            
            miOnlyElf.Click += new EventHandler(miOnlyElf_Click);
            cm.Items.Add(miOnlyElf);
            // Options menu item
            ToolStripMenuItem miOpt = new ToolStripMenuItem("Options");            
            miOpt.Click += new EventHandler(miOpt_Click);
            cm.Items.Add(miOpt);

            cm.Items.Add("-");// separator
            ToolStripMenuItem miExit = new ToolStripMenuItem("Exit");            
            miExit.Click += new EventHandler(miExit_Click);
            cm.Items.Add(miExit);

            miRot.Enabled = false;
            // context menu
            ni.ContextMenuStrip = cm;
            // show form on double click
            ni.DoubleClick += new EventHandler(ni_DoubleClick);
            // for Windows XP
            if (Environment.OSVersion.Version.Major == 5)
            {
                //get registry subkey
                rkWallPaper = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", true);
                //set registry value
                rkWallPaper.SetValue("EnableBalloonTips", 1);
                //close to save the value
                rkWallPaper.Close();
            }
            // for Windows Vista
            else if (Environment.OSVersion.Version.Major == 6)
            {
                //get registry subkey
                rkWallPaper = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", true);
                //set registry value
                rkWallPaper.SetValue("ShowInfoTip", 1);
                //close to save the value
                rkWallPaper.Close();
            }
            ni.ShowBalloonTip(500, "ScreenElf",
                              "Right click or double click\nthe icon to access options.", ToolTipIcon.Info);
            // read the desktop type from the registry
            rkWallPaper = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");

            string wallpaperStyle = (string)rkWallPaper.GetValue(@"WallpaperStyle");
            string tileWallpaper = (string)rkWallPaper.GetValue(@"TileWallpaper");
            // The value read here is replaced as soon as startRot shows the first image.
            curr = (string)rkWallPaper.GetValue(@"WallPaper");
            rkWallPaper.Close();

            // Only these three combinations set s. Any other registry pair leaves it at its
            // default value.
            if (wallpaperStyle == "0" & tileWallpaper == "1")
            {
                s = Style.Tiled;
            }
            if (wallpaperStyle == "2" & tileWallpaper == "0")
            {
                s = Style.Stretched;
            }
            if (wallpaperStyle == "0" & tileWallpaper == "0")
            {
                s = Style.Centered;
            }

            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);

            tim.Tick += new EventHandler(tim_Tick);
            timAutoSave.Tick += new EventHandler(timAutoSave_Tick);

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // 3600000 ms = 60 × 60 × 1000, which is one hour.
            timAutoSave.Interval = 3600000;// 1 hour
            if(Properties.Settings.Default.Autosave)
            {
                timAutoSave.Start();
            }

            // Rotation starts right away, so the message box for an empty image list can appear at
            // startup.
            startRot();// autostart
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        void timAutoSave_Tick(object sender, EventArgs e)
        {
            Desktop.SaveDesktop();
        }

        internal void miOnlyElf_Click(object sender, EventArgs e)
        {
            // files folder info
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(elfFol);
            // FileInfo array
            System.IO.FileInfo[] rgFiles;
            // new arraylist to hold our .jpg files
            System.Collections.ArrayList elfFiles = new System.Collections.ArrayList();
            // assemble files into array
            rgFiles = di.GetFiles("*.jpg");
            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                elfFiles.Add(fi.FullName);
            }
            // assemble files into array
            rgFiles = di.GetFiles("*.bmp");
            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                elfFiles.Add(fi.FullName);
            }
            // assemble files into array
            rgFiles = di.GetFiles("*.gif");
            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                elfFiles.Add(fi.FullName);
            }
            // assemble files into array
            rgFiles = di.GetFiles("*.png");
            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                elfFiles.Add(fi.FullName);
            }
            // assemble files into array
            rgFiles = di.GetFiles("*.tiff");
            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                elfFiles.Add(fi.FullName);
            }

            // This check only looks at the bundled folder. If it is empty, the mode is forced off
            // instead of toggled.
            if (elfFiles.Count == 0)
            {
                if (f != null)
                {
                    f.cbOS.Checked = false;
                }
                miOnlyElf.Checked = false;
                onlyElf = false;
                MessageBox.Show("Image folder doesn't contain any images of the supported types.",
                                "ScreenElf", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (!onlyElf)
            {                
                onlyElf = true;
                miOnlyElf.Checked = true;
                if (f != null)
                {
                    f.cbOS.Checked = true;
                }
                // A running rotation is restarted so that the new onlyElf setting rebuilds al. A
                // stopped rotation just keeps the flag for the next start.
                if (tim.Enabled)
                {
                    tim.Stop();
                    startRot();
                }
            }
            else
            {
                onlyElf = false;
                miOnlyElf.Checked = false; 
                if (f != null)
                {
                    f.cbOS.Checked = false;
                }
                if (tim.Enabled)
                {
                    tim.Stop();
                    startRot();
                }
            }
        }


        internal void miStop_Click(object sender, EventArgs e)
        {
            tim.Stop();
            miRot.Enabled = true;
            miStop.Enabled = false;
            if (f != null)
            {
                f.btnStop.Enabled = false;
                f.btnRotate.Enabled = true;
            }
        }

        /// <summary>
        /// Rotate method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tim_Tick(object sender, EventArgs e)
        {
            index++;//counter

            // Once index passes the last image it wraps to 0. With 3 images the order is 1, 2, 0, 1,
            // and so on.
            if (index <= al.Count - 1)
            {
                changeWallpaper();
            }
            else
            {
                index = 0;
                changeWallpaper();
            }
        }

        private void changeWallpaper()
        {
            WallpaperInfo mi = new WallpaperInfo(al[index].ToString(), Style.Stretched);

            // A tick that comes while the previous change is still running skips applying the
            // wallpaper, but the label and curr still move on to this image.
            if (!bw.IsBusy)
                bw.RunWorkerAsync(mi);

            // show image name
            filePath = al[index].ToString();
            curr = filePath;
            if (f != null)
            {
                f.lblCur.Text = System.IO.Path.GetFileName(curr);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It always writes stretched style, then changes the wallpaper,
        /// converting the image to BMP when the OS version needs it. It does no UI work.
        /// </summary>
        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            WallpaperInfo mi = e.Argument as WallpaperInfo;

            Microsoft.Win32.RegistryKey rkWallPaper;
            // Open the desktopkey
            rkWallPaper = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true);

            // WallpaperStyle 2 = Stretched
            string wallpaperStyle = "2";
            // TileWallpaper 0 = Not tiled
            string tileWallpaper = "0";

            // write the new values to the registry
            rkWallPaper.SetValue(@"WallpaperStyle", wallpaperStyle);
            rkWallPaper.SetValue(@"TileWallpaper", tileWallpaper);

            // close the key to save the value
            rkWallPaper.Close();

            // for Windows XP
            if (Environment.OSVersion.Version.Major == 5)
            {
                // the path to the temp folder
                string tempPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\Temp";
                // a temp folder object
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(tempPath);
                // get all files in the folder
                System.IO.FileInfo[] x = di.GetFiles();
                // if some files are there, delete them
                if (x.Length != 0)
                {
                    // get the files as a string array
                    string[] files1 = System.IO.Directory.GetFiles(tempPath);
                    // delete the files
                    foreach (string here in files1)
                    {
                        System.IO.File.Delete(here);
                    }
                }
                // bmp extension required
                if (System.IO.Path.GetExtension(mi.filePath) != ".bmp")
                {
                    // get the filename without extension
                    string name = System.IO.Path.GetFileNameWithoutExtension(mi.filePath);
                    // assemble temporary file name
                    string fileTemp = tempPath + @"\" + name + ".bmp"; // temporary file
                    // get the original image
                    System.Drawing.Image img = System.Drawing.Image.FromFile(mi.filePath);
                    // save as bmp in a temp folder in our app's folder
                    img.Save(fileTemp, System.Drawing.Imaging.ImageFormat.Bmp);
                    img.Dispose();
                    // write the file path to our bmp
                    mi.filePath = fileTemp;
                }
                // our work is here
                // Set the desktop backdrop
                SystemParametersInfo(20, 0, mi.filePath, 3);
            }

            // for Windows Vista
            else if (Environment.OSVersion.Version.Major == 6)
            {
                // the path to the temp folder
                string tempPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\Temp";
                // a temp folder object
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(tempPath);
                // get all files in the folder
                System.IO.FileInfo[] x = di.GetFiles();
                // if some files are there, delete them
                if (x.Length != 0)
                {
                    // get the files as a string array
                    string[] files1 = System.IO.Directory.GetFiles(tempPath);
                    // delete the files
                    foreach (string here in files1)
                    {
                        System.IO.File.Delete(here);
                    }
                }
                // bmp or jpg extension required
                if (System.IO.Path.GetExtension(mi.filePath) != ".bmp"
                    & System.IO.Path.GetExtension(mi.filePath) != ".jpg")
                {
                    // get the filename without extension
                    string name = System.IO.Path.GetFileNameWithoutExtension(mi.filePath);
                    // assemble temporary file name
                    string fileTemp = tempPath + @"\" + name + ".bmp"; // temporary file
                    // get the original image
                    System.Drawing.Image img = System.Drawing.Image.FromFile(mi.filePath);
                    // save as bmp in a temp folder in our app's folder
                    img.Save(fileTemp, System.Drawing.Imaging.ImageFormat.Bmp);
                    img.Dispose();
                    // write the file path to our bmp
                    mi.filePath = fileTemp;
                }
                // our work is here
                // Set the desktop backdrop
                SystemParametersInfo(20, 0, mi.filePath, 3);
            }
        }

        void ni_BalloonTipClicked(object sender, EventArgs e)
        {
            miOpt_Click(sender, e);
        }

        void ni_DoubleClick(object sender, EventArgs e)
        {
            miOpt_Click(sender, e);
        }

        void miExit_Click(object sender, EventArgs e)
        {
            ni.Visible = false;
            ni.Dispose();
            Application.Exit();
        }

        /// <summary>
        /// Opens the options form modally, or brings the open one to the front. f stays set after
        /// the form closes, and the UI update code checks it for null.
        /// </summary>
        void miOpt_Click(object sender, EventArgs e)
        {
            bool formExists = false;
            if (Application.OpenForms.Count > 0)
            {
                foreach (Form frm in Application.OpenForms)
                {
                    // The check matches on the form's Name property, which only works if frmMain
                    // keeps that name.
                    if (frm.Name == "frmMain")
                    {
                        formExists = true;
                    }
                }
            }
            if (!formExists)
            {
                f = new frmMain(this);
                // ShowDialog blocks until the form closes, so the focus code below runs afterwards
                // and then acts on a form that is already closed.
                f.ShowDialog();
            }
            // switch to form
            if (f != null)
            {
                // Toggling TopMost on and off raises the window above other applications without
                // leaving it pinned on top.
                f.TopMost = true;
                f.Focus();
                f.BringToFront();
                f.TopMost = false;
            }
           
        }

        void miRot_Click(object sender, EventArgs e)
        {
            startRot();
        }

        /// <summary>
        /// Starts the rotation
        /// </summary>
        internal void startRot()
        {
            // new arraylist to hold our file names
            al = new System.Collections.ArrayList();

            if (!onlyElf)
            {
                // win Wallpaper folder info
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(winFol);
                // fill the arraylist from the firectory
                fillArray(di);
            }
                // files folder info
            System.IO.DirectoryInfo di2 = new System.IO.DirectoryInfo(elfFol);
            // fill the arraylist from the firectory
            fillArray(di2);


            // If no images are found, the UI is reset to the stopped state and the timer is left
            // as it was.
            if (al.Count == 0)
            {
                if (f != null)
                {
                    f.btnStop.Enabled = false;
                    f.btnRotate.Enabled = true;
                }
                miRot.Enabled = true;
                miStop.Enabled = false;
                MessageBox.Show("Selected folder doesn't contain any images of the supported types.", "ScreenElf", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (f != null)
            {
                f.btnStop.Enabled = true;
                f.btnRotate.Enabled = false;
            }
            miRot.Enabled = false;
            miStop.Enabled = true;
            // start rotation
            index = 0;
            WallpaperInfo mi = new WallpaperInfo(al[0].ToString(), Style.Stretched);
            if (!bw.IsBusy)
                bw.RunWorkerAsync(mi);
            // show image name
            filePath = al[0].ToString();
            curr = filePath;
            if (f != null)
            {
                f.lblCur.Text = System.IO.Path.GetFileName(curr);
            }
            // show style
            s = Style.Stretched;
            if (f != null)
            {
                f.rbStr.Checked = true;
            }
            tim.Interval = interval * 1000;
            tim.Start();
        }

        /// <summary>
        /// Fills the Arraylist with file paths
        /// </summary>
        /// <param name="di">given directory info</param>
        internal void fillArray(System.IO.DirectoryInfo di)
        {
            // FileInfo array
            System.IO.FileInfo[] rgFiles;

            // assemble files into array
            rgFiles = di.GetFiles("*.jpg");

            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                al.Add(fi.FullName);
            }

            // assemble files into array
            rgFiles = di.GetFiles("*.bmp");

            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                al.Add(fi.FullName);
            }

            // assemble files into array
            rgFiles = di.GetFiles("*.gif");

            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                al.Add(fi.FullName);
            }

            // assemble files into array
            rgFiles = di.GetFiles("*.png");

            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                al.Add(fi.FullName);
            }

            // assemble files into array
            rgFiles = di.GetFiles("*.tiff");

            // for each file found, add it to the file names arraylist
            foreach (System.IO.FileInfo fi in rgFiles)
            {
                al.Add(fi.FullName);
            }
        }
    }

    /// <summary>
    /// Saves and restores desktop icon positions by sending list-view messages to the shell's icon
    /// window, using buffers allocated inside its process.
    /// </summary>
    internal static class Desktop
    {
        #region Constants declaration
        // for OpenProcess
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/openprocess.asp
        private const int STANDARD_RIGHTS_REQUIRED = 983040;
        private const int SECTION_QUERY = 1;
        private const int SECTION_MAP_WRITE = 2;
        private const int SECTION_MAP_READ = 4;
        private const int SECTION_MAP_EXECUTE = 8;
        private const int SECTION_EXTEND_SIZE = 16;
        private const int SECTION_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SECTION_QUERY | SECTION_MAP_WRITE | SECTION_MAP_READ | SECTION_MAP_EXECUTE | SECTION_EXTEND_SIZE);
        private const int PROCESS_VM_OPERATION = 8;
        private const int PROCESS_VM_READ = 16;
        private const int PROCESS_VM_WRITE = 32;

        // for VirtualAllocEx
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/virtualallocex.asp
        public const int MEM_COMMIT = 4096;
        private const int MEM_RESERVE = 8192;

        // for VirtualFreeEx
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/virtualfreeex.asp
        public const int MEM_RELEASE = 32768;

        // for Memory protection
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/memory_protection_constants.asp
        public const int PAGE_READWRITE = 4;

        // window styles
        private const int GWL_STYLE = (-16);

        // DesktopIconStyles
        // Desk top autoarrange icons
        private const int LVS_AUTOARRANGE = 256;

        // listview messages
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/commctls/listview/messages/lvm_getitemcount.asp
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/commctls/listview/messages/lvm_getitemposition.asp
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/commctls/listview/messages/lvm_setitemposition.asp
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/commctls/listview/messages/lvm_getitemtext.asp
        private const int LVM_FIRST = 4096;
        private const int LVM_GETITEMCOUNT = 4100;
        private const int LVM_GETITEMPOSITION = 4112;
        public const int LVM_SETITEMPOSITION = 4111;
        private const int LVM_GETITEMTEXT = 4141; //		   (LVM_FIRST + 115)

        // for SendMessage
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windowreference/windowmessages/wm_command.asp
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/programmersguide/shell_int/shell_int_programming/program_folders/arranging_folders.asp
        private const int WM_COMMAND = 273;
        private const int IDM_TOGGLEAUTOARRANGE = 28737;
        private const int IDM_TOGGLEAUTOALIGN = 28756;

        private const int LVIF_TEXT = 1;
        private const int MAX_LVMSTRING = 255;

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/openprocess.asp
        public const int PROCESS_QUERY_INFORMATION = 1024;

        #endregion Constants declaration

        public static POINTAPI[] m_OriginalPoint;
        public static string[] m_Items;
        private static bool m_AutoArrange;

        #region Windows Functions declaration

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/openprocess.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr OpenProcess([System.Runtime.InteropServices.In] System.Int32 dwDesiredAccess, [System.Runtime.InteropServices.In] System.Int32 bInheritHandle, [System.Runtime.InteropServices.In] System.Int32 dwProcessId);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/virtualallocex.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr VirtualAllocEx([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] System.Int32 lpAddress, [System.Runtime.InteropServices.In] System.Int32 dwSize, [System.Runtime.InteropServices.In] System.Int32 flAllocationType, [System.Runtime.InteropServices.In] System.Int32 flProtect);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/virtualfreeex.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int VirtualFreeEx([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] IntPtr lpAddress, [System.Runtime.InteropServices.In] System.Int32 dwSize, [System.Runtime.InteropServices.In] System.Int32 dwFreeType);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/closehandle.asp
        [System.Runtime.InteropServices.DllImport("Kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int CloseHandle([System.Runtime.InteropServices.In] System.IntPtr hObject);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/findwindow.asp
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FindWindowA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr FindWindow([System.Runtime.InteropServices.In] System.String lpClassName, [System.Runtime.InteropServices.In] System.String lpWindowName);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/findwindowex.asp
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FindWindowExA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr FindWindowEx([System.Runtime.InteropServices.In] System.IntPtr hWndParent, [System.Runtime.InteropServices.In] System.Int32 hWndChildAfter, [System.Runtime.InteropServices.In] System.String lpClassName, [System.Runtime.InteropServices.In] System.String lpWindowName);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/getwindowthreadprocessid.asp		
        [System.Runtime.InteropServices.DllImport("user32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetWindowThreadProcessId([System.Runtime.InteropServices.In] System.IntPtr hWnd, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 lpdwProcessId);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/getwindowlong.asp
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetWindowLongA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 GetWindowLong([System.Runtime.InteropServices.In] System.IntPtr hWnd, [System.Runtime.InteropServices.In] Int32 nIndex);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/readprocessmemory.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 ReadProcessMemory([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] IntPtr lpBaseAddress, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref POINTAPI lpBuffer, [System.Runtime.InteropServices.In] Int32 nSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref Int32 lpNumberOfBytesWritten);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/readprocessmemory.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 ReadProcessMemory([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] IntPtr lpBaseAddress, [System.Runtime.InteropServices.Out] System.Text.StringBuilder lpBuffer, [System.Runtime.InteropServices.In] Int32 nSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref Int32 lpNumberOfBytesWritten);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/writeprocessmemory.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 WriteProcessMemory([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] IntPtr lpBaseAddress, [System.Runtime.InteropServices.In] ref POINTAPI lpBuffer, [System.Runtime.InteropServices.In] Int32 nSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref Int32 lpNumberOfBytesWritten);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/memory/base/writeprocessmemory.asp
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 WriteProcessMemory([System.Runtime.InteropServices.In] System.IntPtr hProcess, [System.Runtime.InteropServices.In] IntPtr lpBaseAddress, [System.Runtime.InteropServices.In] ref LVITEM lpBuffer, [System.Runtime.InteropServices.In] Int32 nSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref Int32 lpNumberOfBytesWritten);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/getparent.asp
        [System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetParent([System.Runtime.InteropServices.In] System.IntPtr hWnd);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/sendmessage.asp
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 SendMessage([System.Runtime.InteropServices.In] System.IntPtr hWnd, [System.Runtime.InteropServices.In] Int32 wMsg, [System.Runtime.InteropServices.In] Int32 wParam, [System.Runtime.InteropServices.In] Int32 lParam);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/sendmessage.asp		
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        private static extern Int32 SendMessage([System.Runtime.InteropServices.In] System.IntPtr hWnd, [System.Runtime.InteropServices.In] Int32 wMsg, [System.Runtime.InteropServices.In] Int32 wParam, [System.Runtime.InteropServices.In] IntPtr lParam);

        #endregion Windows Functions declaration

        #region Private Function Wrappers

        /// <summary>
        /// Opens pid with VM operation, read and write rights, and commits memSize bytes of
        /// read-write memory in that process. The caller owns both the handle and the block.
        /// Neither result is checked for zero.
        /// </summary>
        public static IntPtr GetMemSharedNT(Int32 pid, Int32 memSize, ref IntPtr hProcess)
        {
            // The access rights are added together rather than OR-ed. This works only because the
            // flags are distinct bits: 8+16+32 = 56.
            hProcess = OpenProcess(PROCESS_VM_OPERATION + PROCESS_VM_READ + PROCESS_VM_WRITE, 0, pid);
            // A zero address lets the system choose where the block goes.
            return VirtualAllocEx(hProcess, 0, memSize, MEM_COMMIT | MEM_RESERVE, PAGE_READWRITE);
        }

        /// <summary>
        /// Releases the whole region and then closes the handle. Any use of hProcess after this
        /// call acts on a closed handle. MEM_RELEASE takes a size of 0, the whole region.
        /// </summary>
        public static void FreeMemSharedNT(IntPtr hProcess, IntPtr MemAddress, Int32 memSize)
        {
            VirtualFreeEx(hProcess, MemAddress, 0, MEM_RELEASE);
            CloseHandle(hProcess);
        }

        #endregion Private Function Wrappers

        #region Support Functions

        /// <summary>
        /// Reads every desktop icon's label and position from the shell's list view and writes them
        /// to three parallel files under Data. Line n of each file belongs to the same icon.
        /// Returns false when there is no list view or it has no icons.
        /// </summary>
        public static bool SaveDesktop()
        {
            LVITEM vItem = new LVITEM();
            int lpNumberOfBytesRead = 0;
            IntPtr hProcess = IntPtr.Zero;
            IntPtr mem;
            IntPtr MemLVItem = IntPtr.Zero;
            int structSize = 0, itemCount = 0, bytesWritten = 0, procID = 0, style = 0;
            IntPtr deskTophWnd;

            deskTophWnd = GetSysLVHwnd();

            if (deskTophWnd.Equals(System.IntPtr.Zero))
                return false;

            style = GetWindowLong(deskTophWnd, GWL_STYLE);
            // Auto-arrange is turned off through the parent view's menu command. It is turned back
            // on once the icons are counted, and m_AutoArrange only records that it was on.
            if ((style & LVS_AUTOARRANGE) == LVS_AUTOARRANGE)
            {
                m_AutoArrange = true;
                IntPtr parent = GetParent(deskTophWnd);
                SendMessage(parent, WM_COMMAND, IDM_TOGGLEAUTOARRANGE, 0);
            }

            //Get the desktop icon count
            itemCount = SendMessage(deskTophWnd, LVM_GETITEMCOUNT, 0, 0);
            if ((style & LVS_AUTOARRANGE) == LVS_AUTOARRANGE)
                SendMessage(GetParent(deskTophWnd), WM_COMMAND, IDM_TOGGLEAUTOARRANGE, 0);

            // This returns early with the saved files left unchanged, so a later restore uses the
            // previous snapshot.
            if (itemCount == 0) return false;

            m_OriginalPoint = new POINTAPI[itemCount];
            m_Items = new string[itemCount];
            // The size of one POINTAPI is 8 bytes, two 32-bit ints. The remote block is reused for
            // every item.
            structSize = System.Runtime.InteropServices.Marshal.SizeOf(m_OriginalPoint[0]);
            GetWindowThreadProcessId(deskTophWnd, ref procID);
            // LVM_GETITEMPOSITION writes the point through the lParam pointer, so the buffer has
            // to be allocated in the desktop process and then read back with ReadProcessMemory.
            mem = GetMemSharedNT(procID, structSize, ref hProcess);
            WriteProcessMemory(hProcess, mem, ref m_OriginalPoint[0], structSize, ref bytesWritten);
            // save the original points to m_OriginalPoint
            for (int i = 0; i <= itemCount - 1; i++)
            {
                SendMessage(deskTophWnd, LVM_GETITEMPOSITION, i, mem);
                ReadProcessMemory(hProcess, mem, ref m_OriginalPoint[i], structSize, ref lpNumberOfBytesRead);
            }

            // This releases the point buffer and closes that handle. The label pass below opens a
            // new one.
            FreeMemSharedNT(hProcess, mem, structSize);

            // allocating LVITEM structure to save the text in the desktop icon
            structSize = System.Runtime.InteropServices.Marshal.SizeOf(vItem);
            MemLVItem = GetMemSharedNT(procID, structSize, ref hProcess);


            // The label buffer is 255 bytes with ANSI text. Longer labels are cut off, and that
            // must match RestoreDesktop's limit or the labels will not compare equal.
            IntPtr Memtext = VirtualAllocEx(hProcess, 0, MAX_LVMSTRING, MEM_COMMIT | MEM_RESERVE, PAGE_READWRITE);
            vItem.mask = LVIF_TEXT; //we are getting the text item
            vItem.iSubItem = 0; //the zero based column
            vItem.pszText = Memtext; //text
            vItem.cchTextMax = MAX_LVMSTRING; //the max text 
            WriteProcessMemory(hProcess, MemLVItem, ref vItem, structSize, ref bytesWritten);
            System.Text.StringBuilder strbuffer = new System.Text.StringBuilder(MAX_LVMSTRING);
            for (int i = 0; i <= itemCount - 1; i++)
            {
                SendMessage(deskTophWnd, LVM_GETITEMTEXT, i, MemLVItem);
                ReadProcessMemory(hProcess, Memtext, strbuffer, MAX_LVMSTRING, ref lpNumberOfBytesRead);
                m_Items[i] = strbuffer.ToString();
            }
            // Both blocks are released before the handle is closed.
            VirtualFreeEx(hProcess, Memtext, 0, MEM_RELEASE);
            VirtualFreeEx(hProcess, MemLVItem, 0, MEM_RELEASE);
            CloseHandle(hProcess);

            // write the desktop items and their coordinates to files
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\Data";
            string filepath = path + @"\Items.txt";
            if (System.IO.File.Exists(filepath))
            {
                System.IO.File.Delete(filepath);
            }
            System.IO.StreamWriter SW = System.IO.File.CreateText(filepath);
            foreach (string i in m_Items)
            {
                SW.WriteLine(i);
            }
            SW.Close();

            filepath = path + @"\CoordsX.txt";
            if (System.IO.File.Exists(filepath))
            {
                System.IO.File.Delete(filepath);
            }
            SW = System.IO.File.CreateText(filepath);
            foreach (POINTAPI i in m_OriginalPoint)
            {
                SW.WriteLine(i.x);
            }
            SW.Close();

            filepath = path + @"\CoordsY.txt";
            if (System.IO.File.Exists(filepath))
            {
                System.IO.File.Delete(filepath);
            }
            SW = System.IO.File.CreateText(filepath);
            foreach (POINTAPI i in m_OriginalPoint)
            {
                SW.WriteLine(i.y);
            }
            SW.Close();
            return true;
        }

        /// <summary>
        /// Walks Progman, then SHELLDLL_DefView, then SysListView32 to find the list view that
        /// holds the desktop icons. Each step returns zero if the one before it failed.
        /// </summary>
        private static IntPtr GetSysLVHwnd()
        {
            IntPtr hwnd = FindWindow("Progman", null);
            hwnd = FindWindowEx(hwnd, 0, "SHELLDLL_defVIEW", null);
            return FindWindowEx(hwnd, 0, "SysListView32", null);
        }

        /// <summary>
        /// Moves each current desktop icon to the position saved under the same label in
        /// Data\Items.txt, CoordsX.txt and CoordsY.txt. Returns false when the list view is not
        /// found or has no icons.
        /// </summary>
        public static bool RestoreDesktop()
        {
            int lvCount = 0;
            IntPtr deskTophWnd = new IntPtr();
            int style = 0;
            deskTophWnd = GetSysLVHwnd();
            if (deskTophWnd.Equals(System.IntPtr.Zero))
                return false;
            style = GetWindowLong(deskTophWnd, GWL_STYLE);
            // Auto-arrange is toggled off first. While it is on, the list view lays the icons out
            // again and ignores the positions that are set.
            if ((style & LVS_AUTOARRANGE) == LVS_AUTOARRANGE)
            {
                m_AutoArrange = true;
                IntPtr parent = GetParent(deskTophWnd);
                SendMessage(parent, WM_COMMAND, IDM_TOGGLEAUTOARRANGE, 0);
            }

            //Get the desktop icon count			
            lvCount = SendMessage(deskTophWnd, LVM_GETITEMCOUNT, 0, 0);
            //if there were items on the desktop?
            if (lvCount == 0)
                return false;



            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\Data";
            string filepathitems = path + @"\Items.txt";
            string filepathx = path + @"\CoordsX.txt";
            string filepathy = path + @"\CoordsY.txt";

            if (System.IO.File.Exists(filepathitems) & System.IO.File.Exists(filepathx) & System.IO.File.Exists(filepathy))
            {
                System.IO.StreamReader SR = System.IO.File.OpenText(filepathitems);
                int i1 = 0;
                string s;
                // The file is read twice, once to count the lines and once to fill an array of
                // exactly that size.
                while ((s = SR.ReadLine()) != null)
                {
                    i1++;
                }
                SR.Close();
                m_Items = new string[i1];
                if (i1 > 0)
                {
                    SR = System.IO.File.OpenText(filepathitems);
                    for (int i = 0; i < i1; i++)
                    {
                        s = SR.ReadLine();
                        m_Items[i] = s;
                    }
                    SR.Close();
                }

                SR = System.IO.File.OpenText(filepathx);
                i1 = 0;
                while ((s = SR.ReadLine()) != null)
                {
                    i1++;
                }
                SR.Close();
                // The point array is sized from the X file's line count. Items and points are then
                // paired only by index, so the three files must have been written together with
                // the same number of lines.
                m_OriginalPoint = new POINTAPI[i1];
                if (i1 > 0)
                {
                    SR = System.IO.File.OpenText(filepathx);
                    for (int i = 0; i < i1; i++)
                    {
                        s = SR.ReadLine();
                        // Convert.ToInt32 throws on a non-numeric line. It returns 0 for a null
                        // line.
                        m_OriginalPoint[i].x = Convert.ToInt32(s);
                    }
                    SR.Close();
                }

                SR = System.IO.File.OpenText(filepathy);
                i1 = 0;
                while ((s = SR.ReadLine()) != null)
                {
                    i1++;
                }
                SR.Close();
                if (i1 > 0)
                {
                    SR = System.IO.File.OpenText(filepathy);
                    for (int i = 0; i < i1; i++)
                    {
                        s = SR.ReadLine();
                        // Y values are written into the array sized from CoordsX.txt. If
                        // CoordsY.txt has more lines than CoordsX.txt, this write goes past the
                        // end of the array.
                        m_OriginalPoint[i].y = Convert.ToInt32(s);
                    }
                    SR.Close();
                }
            }

            // nothing saved yet
            if (m_Items == null || m_OriginalPoint == null)
                return false;

            //set the icon position
            LVITEM lItem = new LVITEM();
            int procID = 0;
            IntPtr hProcess = new IntPtr();
            IntPtr memL = new IntPtr();
            int memSize = 0, sItem = 0, bWritten = 0, bRead = 0;
            GetWindowThreadProcessId(deskTophWnd, ref procID);
            // memSize is 0 here, so this only opens the process handle for hProcess. The returned
            // address is not kept.
            GetMemSharedNT(procID, memSize, ref hProcess);

            //get the text for each icon
            //allocating LVITEM structure to text information from the desktop icons
            sItem = System.Runtime.InteropServices.Marshal.SizeOf(lItem);
            // This call opens the desktop process a second time and overwrites hProcess, so the
            // handle from the call above is closed first.
            CloseHandle(hProcess);
            memL = GetMemSharedNT(procID, sItem, ref hProcess);


            // The text buffer lives inside the desktop's process. LVM_GETITEMTEXT writes through
            // the pszText pointer, and that pointer has to be valid in the process that owns the
            // list view.
            IntPtr pMemtext = VirtualAllocEx(hProcess, 0, MAX_LVMSTRING, MEM_COMMIT | MEM_RESERVE, PAGE_READWRITE);
            lItem.mask = LVIF_TEXT; //we are getting the text property
            lItem.iSubItem = 0; //the zero based column
            lItem.pszText = pMemtext; //text buffer in desktop process memory
            lItem.cchTextMax = MAX_LVMSTRING; //buffer size
            // LVITEM is copied into the remote block before the loop. The list view reads mask,
            // pszText and cchTextMax from there on every LVM_GETITEMTEXT.
            WriteProcessMemory(hProcess, memL, ref lItem, sItem, ref bWritten);
            System.Text.StringBuilder strbuffer = new System.Text.StringBuilder(MAX_LVMSTRING);

            //display all the desktop icon items
            for (int i = 0; i <= lvCount - 1; i++)
            {
                SendMessage(deskTophWnd, LVM_GETITEMTEXT, i, memL);//send the LVM_GETITEMTEXT message for each desktop item
                // The text is read back from the remote buffer after each message. SendMessage is
                // synchronous, so the buffer is filled by the time it returns.
                ReadProcessMemory(hProcess, pMemtext, strbuffer, MAX_LVMSTRING, ref bRead);//reads the text from the memory process


                for (int j = 0; j < m_Items.Length; j++)
                {
                    if (m_Items[j] == strbuffer.ToString())
                    {
                        // MakeLParam packs x into the low 16 bits and y into the high 16 bits. For
                        // example, x=100 and y=200 give 0x00C80064.
                        SendMessage(deskTophWnd, LVM_SETITEMPOSITION, i, MakeLParam(m_OriginalPoint[j].x, m_OriginalPoint[j].y));
                        // Only the first saved entry whose text equals this icon's label is used.
                        // Icons with duplicate labels all get that one position, and icons not in
                        // the saved list are left where they are.
                        break;
                    }
                }

            }
            VirtualFreeEx(hProcess, pMemtext, 0, MEM_RELEASE);
            VirtualFreeEx(hProcess, memL, 0, MEM_RELEASE);
            CloseHandle(hProcess); //close the handle
            return true;
        }

        private static IntPtr MakeLParam(int LoWord, int HiWord)
        {
            // The low word is masked to 16 bits so that a negative x does not spread into the y
            // half. HiWord is shifted unmasked, so a y outside the 16-bit range loses its high
            // bits.
            return (System.IntPtr)((HiWord << 16) | (LoWord & 0xffff));
        }

        #endregion Support Functions

        #region Key Structures

        /// <summary>
        /// Two 32-bit ints laid out to match the native POINT that LVM_GETITEMPOSITION writes.
        /// </summary>
        public struct POINTAPI
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// The field order and the widths must match the native LVITEM, because the struct is
        /// copied byte for byte into the desktop process. Here pszText is pointer-sized and the
        /// rest are 32-bit.
        /// </summary>
        public struct LVITEM
        {
            public int mask;
            public int iItem;
            public int iSubItem;
            public int state;
            public int stateMask;
            public System.IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            internal int lParam;
            internal int iIndent;
        }

        #endregion Key Structures
    }

    class WallpaperInfo
    {
        public string filePath;
        public Style s;
        public WallpaperInfo(string filePath, Style s)
        {
            this.filePath = filePath;
            this.s = s;
        }
    }
}
