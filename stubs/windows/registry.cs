// Stand-in for the Windows host: the registry keys that every Windows user has and that the
// program reads and writes, created in Mono's registry (~/.mono/registry) where missing.
using Microsoft.Win32;

var desktop = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop");
if (desktop.GetValue("WallpaperStyle") == null) desktop.SetValue("WallpaperStyle", "2");
if (desktop.GetValue("TileWallpaper") == null) desktop.SetValue("TileWallpaper", "0");
if (desktop.GetValue("WallPaper") == null)
    desktop.SetValue("WallPaper", System.Environment.GetEnvironmentVariable("SystemRoot") + @"\Web\Wallpaper\img0.jpg");
desktop.Close();
Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced").Close();
