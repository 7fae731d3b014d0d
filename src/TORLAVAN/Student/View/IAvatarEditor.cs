using System;
using TORLAVAN.UMA;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// The avatar being edited, as the editor panels see it.
    /// </summary>
    public interface IAvatarEditor
    {
        UMACharacterRecipe WorkingRecipe { get; }

        /// <summary>
        /// Raised after the avatar has been rebuilt from WorkingRecipe.
        /// </summary>
        event Action AvatarUpdatedEvent;
    }
}
