namespace JalvaRo.Model
{
    /// <summary>
    /// What every action tells of the machine, the app, this library and the app's window.
    /// </summary>
    public class DesktopContext
    {
        public OSInfo OSInfo { get; set; } = new OSInfo();
        public AppInfo AppInfo { get; set; } = new AppInfo();
        public LibraryInfo LibraryInfo { get; set; } = new LibraryInfo();
        public WindowInfo WindowInfo { get; set; } = new WindowInfo();
    }
}
