// A plain stand-in for the analytics service's store of hits: nothing is sent, so every hit stays here, in order, for a test to read.
using System.Collections.Generic;

namespace Analytics
{
    public class AnalyticsCache
    {
        /// <summary>
        /// Every hit stored in this process, oldest first.
        /// </summary>
        public static readonly List<Analytics.Hit> Hits = new List<Analytics.Hit>();

        public void Add(Analytics.Hit hit)
        {
            // Log messages, and so error hits, can arrive from other threads.
            lock (Hits)
            {
                Hits.Add(hit);
            }
        }
    }
}
