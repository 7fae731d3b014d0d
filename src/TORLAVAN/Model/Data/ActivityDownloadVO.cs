/*
 * Empty sealed class whose only member is a parameterless constructor.
 */
namespace TORLAVAN.Model.Data
{
    public sealed class ActivityDownloadVO
    {

        public ActivityDownloadVO()
        {
        }
    }
}
