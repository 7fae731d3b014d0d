/*
 * Builds a read-only score summary for one activity from a JSON response. The identifier and score
 * come from the response unless a score override is given, and pass counts come from an optional
 * list of scored items.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.RCF
{
	public class ActivityResult
	{
		public readonly string ActivityIdentifier;
		public readonly int Score;
		public readonly int MaxScore;		
		public readonly int ItemBasedScore;
		public readonly int ItemBasedScoreMax;

		public ActivityResult(JToken response, int totalScore, int? scoreOverride = null, List<ScoredItem> scoredItems = null)
		{
			MaxScore = totalScore;
			ActivityIdentifier = response.SelectToken("$.activity_id").ToString();

			if (scoreOverride != null)
			{
				Score = scoreOverride.Value;
			}
			else
			{
				// A non-numeric score leaves Score at 0, because TryParse writes 0 when it fails;
				// with no item list both item-based fields also stay 0.
				Int32.TryParse(response.SelectToken("$.score").ToString(), out Score);
			}

			if(scoredItems!=null)
			{
				for(int i=0;i<scoredItems.Count;i++)
				{
					if(scoredItems[i].ItemState==ScoredItem.State.Pass)
					{
						ItemBasedScore++;
					}
				}

				ItemBasedScoreMax = scoredItems.Count;
			}
		}
	}
}
