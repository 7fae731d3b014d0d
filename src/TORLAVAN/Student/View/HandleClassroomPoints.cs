/*
 * Fetches classroom rewards for a student's current subscription, marks them collected on the
 * backend, awards their craft points and then shows one popup per reward in turn. The chain runs
 * through backend callbacks: CheckForRewards requests rewards, ParseRewards turns the JSON into
 * RewardData, TryClaimRewards reports them collected and ClaimAndDisplayRewards awards and
 * displays them. Teachers, teachers acting as students and users without a current subscription
 * send no request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using UnityEngine;
using TORLAVAN.Model.Data.Content;
using static TORLAVAN.Model.BackendProxy;

namespace TORLAVAN.Student.View
{
    public class HandleClassroomPoints : MonoBehaviour
    {
        /// <summary>
        /// Date and point value of one parsed reward; the date is kept as the backend sent it.
        /// </summary>
        private struct RewardData
        {
            public string DateString { get; private set; }
            public int Points { get; private set; }

            public RewardData(string dateString, int points)
            {
                DateString = dateString;
                Points = points;
            }

            public override string ToString()
            {
                return string.Format( "date-awarded: {0}\npoints: {1}", DateString, Points.ToString() );
            }
        }

        [SerializeField] private ClassroomRewardsPopup popup;

        private void Start()
        {
            // Hidden at start; DisplayReward activates the popup when a reward is shown.
            popup.gameObject.SetActive( false );

            if (UserProxy.instance.IsTeacher == false && UserProxy.instance.IsTeacherAsStudent == false )
            {
                CheckForRewards();
            }
        }

        private void CheckForRewards()
        {
            SubscriptionVO subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();

            if( subscription == null )
            {
                return;
            }

            BackendProxyJSONHandler handler = (frontEndAction, response, data) =>
                {
                    // A failed request or one without data ends the chain here with only a log
                    // entry.
                    if( frontEndAction == FrontEndAction.Continue && data != null )
                    {
                        ParseRewards( data );
                    }
                    else
                    {
                        Debug.Log("Could not get any rewards..");
                    }
                };

            AceProxy.instance.GetClassRewards( subscription.ExternalId, subscription.IsHybrid, handler );
        }

        private void ParseRewards(JObject rewardData)
        {
            List<RewardData> rewards = new List<RewardData>();
            bool isSolrarelPlatformUser = EndpointProxy.IsSolrarelPlatformUser;
            // The Solrarel platform uses the keys "rewards" and "dateAwarded", the other backend
            // "Rewards" and "date-awarded"; a response without the array gives an empty list.
            List<JToken> jTokensRewards = rewardData.SelectTokens( isSolrarelPlatformUser?"$.rewards[*]":"$.Rewards[*]" ).ToList();

            for( int i = 0; i < jTokensRewards.Count; i++ )
            { 
                JToken token = jTokensRewards[i];
                string dateString = token.SelectToken( isSolrarelPlatformUser? "dateAwarded" :"date-awarded" ).ToString();

                string value = token.SelectToken( "value" ).ToString();
                int intValue = 0;

                // Entries whose value is not an integer string are dropped: "50" is kept, "fifty"
                // is skipped.
                if( int.TryParse( value, out intValue ) )
                {
                    RewardData rewardDatum = new RewardData( dateString, intValue );

                    rewards.Add( rewardDatum );
                }
            }

            TryClaimRewards( rewards );
        }

        private void TryClaimRewards( List<RewardData> rewardData )
        {
            // Nothing to claim, so no backend call is made and no popup is shown.
            if( rewardData.Count == 0 )
            {
                return;
            }

            SubscriptionVO subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();

            BackendProxyJSONHandler handler = (frontEndAction, response, data) =>
                {
                    // Points are awarded only after the backend answers Continue to the collected
                    // update; any other answer leaves them unawarded.
                    if( frontEndAction == FrontEndAction.Continue )
                    {
                        ClaimAndDisplayRewards( rewardData );
                    }
                };

            AceProxy.instance.UpdateClassRewardsAsCollected( subscription.ExternalId, subscription.IsHybrid, handler );
        }

        private void ClaimAndDisplayRewards( List<RewardData> rewardData )
        {
            // Every reward is awarded before the first popup is shown.
            for( int i = 0; i < rewardData.Count; i++ )
            {
                RewardData datum = rewardData[i];

                ItemProxy.instance.AwardCraftPoints( datum.Points );
            }

            // show the credits give-away
            StartCoroutine( DisplayRewardsImpl( rewardData ) );
        }

        private IEnumerator DisplayRewardsImpl( List<RewardData> rewardData )
        {
            for( int i = 0; i < rewardData.Count; i++ )
            {
                RewardData datum = rewardData[i];

                // Yielding on the popup's coroutine shows rewards one at a time, each after the
                // previous one was closed.
                yield return popup.DisplayReward( datum.Points, datum.DateString );
            }
        }
    }
}
