// Stand-in for the Opencoding console's log history: keeps the item limit the code sets.
namespace Opencoding.LogHistory
{
    public class LogHistory
    {
        public static readonly LogHistory Instance = new LogHistory();

        public int ItemLimit { get; set; } = 1000;
    }
}
