/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;

namespace TORLAVAN.Student.View.Screens.Game
{
  public class ResultsGame : MonoBehaviour
  {
    
  }
}
