/*
 * A tab button with no behaviour of its own beyond OnOffButton.
 */
using UnityEngine;

namespace TORLAVAN.Student.View.Components
{
    public class AvatarItemTab : OnOffButton
    {
    }
}
