/*
 * Mutable holder for a download's progress value and completion flag; nothing enforces a range on
 * Progress.
 */
namespace TORLAVAN.RCF
{
    public class DownloadProgress
    {
        public double Progress;
        public bool Done;
    }
}
