/*
 * Logs the user out to a screen chosen by subscription. Hybrid subscriptions go to the teachers
 * dashboard for the HybridSingle subscriber type and to the course listing otherwise. Every other
 * subscription goes to the teachers dashboard.
 */
using UnityEngine;
using UnityEngine.UI;


using TORLAVAN.Model;

using TORLAVAN.OIDC;


namespace TORLAVAN
{
    public static class SubscriptionBasedActions
    {
        
        public static void GoBackToDashboard()
        {
            if (SubscriptionProxy.instance.CurrentSubscription.IsHybrid)
            {
                UserProxy.instance.Logout(SubscriptionProxy.instance.subscriberType == SubscriptionProxy.SubscriberType.HybridSingle ? UserProxy.OnLogOutScreen.TeachersDashboard : UserProxy.OnLogOutScreen.CourseListingPage);
            }
            else
            {
                UserProxy.instance.Logout(UserProxy.OnLogOutScreen.TeachersDashboard);
            }
        }
    }
}
