using UnityEngine;
using UnityEngine.UI;


using TORLAVAN.Model;
using TORLAVAN.Model.API;

using TORLAVAN.Controller.Command.Subscription;
using TORLAVAN.UI;
using TORLAVAN.OIDC;
using Opencoding.CommandHandlers;

using TORLAVAN.Analytics;

namespace TORLAVAN
{
    public static class SubscriptionBasedActions
    {
        
        public static void GoBackToDashboard()
        {
            if (SubscriptionProxy.instance.CurrentSubscription.IsHybrid)
            {
                UserProxy.instance.Logout(SubscriptionProxy.instance.subscriberType == SubscriptionProxy.SubscriberType.HybridSingle ? UserProxy.OnLogOutScreen.LoginSchools : UserProxy.OnLogOutScreen.LoginSchools_SelectSubscriber);
            }
            else
            {
                UserProxy.instance.Logout(UserProxy.OnLogOutScreen.TeachersDashboard);
            }
        }
    }
}
