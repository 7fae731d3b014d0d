/*
 * Builds a SubscriptionVO from JSON. It reads ExternalId, FancyUIName and TypeString, takes only
 * the first entry of bundles, and gives the subscription a history running from now to a thousand
 * years ahead. The ID is prefixed with FakeSubscription and the class ID; for example, class 3 and
 * ID abc give FakeSubscription3_abc. A missing key makes the indexing or ToString throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TORLAVAN.Model.Data.Content;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.Subscription
{
	public class FakeSubscription
	{
		public static SubscriptionVO CreateSubscription(JToken subscriptionJson, int classID)
		{
			string ID = subscriptionJson["ExternalId"].ToString();
			string ui = subscriptionJson["FancyUIName"].ToString();
			string type = subscriptionJson["TypeString"].ToString();
			var bundle = subscriptionJson["bundles"][0];
			string bundleID = bundle["ID"].ToString();
			string stage = bundle["Stage"].ToString();
			string level = bundle["Level"].ToString();
			SubscriptionVO.BundleData bundleData = new SubscriptionVO.BundleData(bundleID, stage, level);
			List<SubscriptionVO.BundleData> bundles = new List<SubscriptionVO.BundleData> { bundleData };
			SubscriptionVO.HistoryData historyData = new SubscriptionVO.HistoryData(DateTime.Now, DateTime.Now.AddYears(1000));
			return new SubscriptionVO("FakeSubscription" + classID + "_" + ID, ID, type, ui, bundles, historyData, false);
		}
	}
}
