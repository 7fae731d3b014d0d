/*
 * Base for reward records that carry a user id, tag, collected flag and integer value. A record is
 * built either from the two ids or from a dictionary, and each subclass supplies Serialize for the
 * dictionary form.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.Model.Data.Rewards
{
    public abstract class AbstractRewardVO
    {
        public readonly string tag;
        public readonly string userID;
        public readonly int value;

        public bool collected { get; protected set; }

        public AbstractRewardVO(string userID, string tag)
        {
            this.userID = userID;
            this.tag = tag;
        }

        /// <summary>
        /// Requires the keys "userId", "tag" and "collected", or the indexer throws
        /// KeyNotFoundException. A missing "value" gives 0, and the id-only constructor leaves
        /// value at 0 and collected at false.
        /// </summary>
        public AbstractRewardVO(Dictionary<string, object> data)
        {
            userID = data["userId"].ToString();
            tag = data["tag"].ToString();
            collected = bool.Parse(data["collected"].ToString());
            value = data.ContainsKey("value") ? int.Parse(data["value"].ToString()) : 0;
        }

        public abstract Dictionary<string, object> Serialize();
    }


}
