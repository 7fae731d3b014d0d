/*
 * Empty sealed class whose only member is a parameterless constructor.
 */
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

namespace TORLAVAN.Model.Data
{
    public sealed class ActivityResultMultiplayerVO
    {

        public ActivityResultMultiplayerVO()
        {
        }
    }
}
