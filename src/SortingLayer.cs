/*
 * At start, applies the configured sorting layer name and order to this object's renderer, if it
 * has one.
 */
using UnityEngine;

public class SortingLayer : MonoBehaviour
{
 public int sortingOrder;
 public string sortingLayer = "Default";

 protected void Start ()
 {
  var renderer = GetComponent<Renderer>();
  if(renderer != null)
  {
   renderer.sortingLayerName = sortingLayer;
   renderer.sortingOrder = sortingOrder;
  }
 }
}
