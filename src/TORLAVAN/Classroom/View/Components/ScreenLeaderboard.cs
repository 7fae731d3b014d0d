/*
 * An overlay screen element with no members of its own; it has only the View property and hooks
 * inherited from OverlayScreenElement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.Model.Data;

namespace TORLAVAN.Classroom.View.Components
{
    public class ScreenLeaderboard : OverlayScreenElement
    {
        
    }
}
