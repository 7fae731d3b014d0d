/*
 * Lets a coroutine wait for a server call. WaitForServerCallback hands a fresh RequestTracker to
 * the caller's action, which must later call Finish or Cancel on it, and then yields once per
 * frame until one of them has been called.
 */
using TORLAVAN.Model;
using System;
using System.Collections;
using System.Globalization;
using System.Net;

public class BaseWebFrontEndServiceProxy : AbstractLoadableProxy
{
    public class RequestTracker
    {
        public bool Finished { get; private set; }
        public bool Cancelled { get; private set; }
        public HttpStatusCode rawCode { get; private set; }

        public RequestTracker()
        {
            Finished = false;
            // Unused marks that no real status has been recorded yet.
            rawCode = HttpStatusCode.Unused;
        }

        public void Finish(HttpStatusCode code)
        {
            Finished = true;
            rawCode = code;
        }

        internal void Cancel()
        {
            Cancelled = true;
        }
    }

    public static IEnumerator WaitForServerCallback(Action<RequestTracker> request)
    {
        RequestTracker req = new RequestTracker();
        request(req);

        // If the action never calls Finish or Cancel, this loop never ends.
        while (!req.Finished && !req.Cancelled)
            yield return null;
    }

	public static DateTime GetRealDateTime(string date)
	{
		// The parsed offset is discarded: DateTime returns the clock time as written, not
		// converted to local time or UTC.
		return DateTimeOffset.Parse(date, CultureInfo.InvariantCulture).DateTime;
	}
}
