/*
 * Hooks a handler onto the static TrackClassJoinedEvent when the class is first used, so invoking
 * it with true records a "Join Class" button click.
 */
using System;
using UnityEngine;

namespace Analytics
{
    public class ClassAnalytics
    {
        static public Action<bool> TrackClassJoinedEvent;
        

        static ClassAnalytics()
        {
            TrackClassJoinedEvent += OnJoinClass;
        }
        
        static void OnJoinClass(bool success)
        {
            if (success)
            {
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Join Class",-1, null, false );
            }
        }
        
    }
}
