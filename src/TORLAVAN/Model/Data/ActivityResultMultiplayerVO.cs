using TORLAVAN.Model.Data.Content;
using TORLAVAN.IXVALIN;

namespace TORLAVAN.Model.Data
{
    /// <summary>
    /// Holds no data; only its type is carried.
    /// </summary>
    public sealed class ActivityResultMultiplayerVO
    {

        public ActivityResultMultiplayerVO()
        {
        }
    }
}
