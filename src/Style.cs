namespace ScreenElf
{
    /// <summary>
    /// The ways Windows lays the wallpaper on the desktop.
    /// </summary>
    public enum Style
    {
        Tiled,
        Stretched,
        Centered
    }
}
