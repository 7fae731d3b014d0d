/*
 * Declares a view type that adds nothing to AbstractTORLAVANView and has no behavior of its own.
 */
using Opencoding.CommandHandlerSystem;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace TORLAVAN.RCF
{
  public class ViewBrowserTest : AbstractTORLAVANView
  {  
  }
}
