/*
 * Declares an empty component whose class body has no fields, methods or behaviour of its own.
 */
using UnityEngine;

using TORLAVAN.Model;
using TORLAVAN.Student.Model;
using TORLAVAN.UMA;
using TORLAVAN.RCF;
using TORLAVAN.Content;
using TORLAVAN.Model.Data.Content;

using DG.Tweening;


namespace TORLAVAN.Student.View.Screens.Game
{
  public class ResultsPractise : MonoBehaviour
  {
    
  }
}
