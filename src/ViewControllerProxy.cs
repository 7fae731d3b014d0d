/*
 * Finds the scene object named _ViewController on first use and caches its ViewController
 * component for later calls.
 */
using UnityEngine;
using TORLAVAN;
using UView;
using TORLAVAN.Model;

public class ViewControllerProxy : AbstractProxy {
	public static ViewControllerProxy instance {
		get { return GetOrCreateProxy<ViewControllerProxy>(); }
	}

    // cach the viewController
    private ViewController viewController;

    /// <summary>
    /// Gets the view controller.
    /// </summary>
    /// <returns>The view controller.</returns>
    public ViewController GetViewController()
    {
        // Unity's overloaded null check also treats a destroyed component as null, so it is looked
        // up again. If the object is missing, null is returned and the search repeats on the next
        // call.
        if (viewController == null)
        {
            GameObject controller = GameObject.Find("_ViewController");
            if (controller != null)
            {
                viewController = controller.GetComponent<ViewController>();
            }
        }

        return viewController;
    }
}
