/*
 * Keeps a short history of visited screens so a back button can return to one. AddLocation records
 * each screen change except the two loading views and keeps only the ten most recent.
 * GoBackToPreviousLocation replays the last entry through the controller it was recorded with. The
 * units view is the exception and is relaunched through StudentModuleProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using UnityEngine;
using UView;

public class GoBackViewControllerProxy : AbstractProxy
{
    public static GoBackViewControllerProxy instance
    {
        get
        {
            return GetOrCreateProxy<GoBackViewControllerProxy>();
        }
    }

    private Type[] ignoreTypes = new Type[] { typeof(ViewLoad), typeof(ViewAppLoad) };
    private List<ScreenInfo> screenHistory = new List<ScreenInfo>();

    public ScreenInfo[] ScreenHistory
    {
        get
        {
            // Returns a copy, so callers cannot change the stored history.
            return screenHistory.ToArray();
        }
    }

    public void GoBackToPreviousLocation()
    {
        // With an empty history nothing happens. The last entry is read but not removed, and it is
        // the most recently added screen.
        if (screenHistory.Count > 0)
        {
            ScreenInfo si = screenHistory.Last();
            if (si.ScreenType == typeof(ViewUnits))
            {
                StudentModuleProxy.instance.LaunchUnits(null, false);
                return;
            }
            else
            {
                si.Controller.ChangeLocation(si.ScreenType, si.Data, false);
            }
        }
    }

    //Keeps track of screens visited to allow return to previous screen - back button
    public void AddLocation(ViewController controller, Type screenType, object data)
    {
        if (!ignoreTypes.Contains(screenType))
        {
            this.screenHistory.Add(new ScreenInfo(controller, screenType, data));
            // The 11th add drops the oldest entry, so the list never holds more than ten.
            if (screenHistory.Count > 10)
            {
                this.screenHistory.Remove(screenHistory[0]);
            }
        }
    }

    /// <summary>
    /// One recorded visit: the controller that showed the screen, the screen type and the data it
    /// was opened with.
    /// </summary>
    public class ScreenInfo
    {
        public ViewController Controller;
        public Type ScreenType;
        public object Data;

        public ScreenInfo(ViewController controller, Type screenType, object data)
        {
            this.Controller = controller;
            this.ScreenType = screenType;
            this.Data = data;
        }
    }
}
