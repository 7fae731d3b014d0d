/*
 * Keeps one process-wide offset: reading Time returns the local clock plus that offset, and
 * setting Time stores the difference from now.
 */
using System;

namespace Api.Web
{
    public static class ServerTime
    {
        static private TimeSpan _serverTimeOffset = TimeSpan.Zero;
        public static DateTime Time
        {
            get
            {
                return DateTime.Now + _serverTimeOffset;
            }
            set
            {
                _serverTimeOffset = value - DateTime.Now;
            }
        }
    }
}
