// Stand-in for the Opencoding in-game debug console: nothing is drawn; it keeps whether it is shown.
namespace Opencoding.Console
{
    public class DebugConsole
    {
        public static readonly DebugConsole Instance = new DebugConsole();

        public static bool IsVisible { get; set; }

        public void ShowConsoleInstantly()
        {
            IsVisible = true;
        }
    }
}
