/*
 * Tests the app's network layer against the backend that Run starts: the server clock and online
 * state set by the health check, retries and the error popup, cached answers and postponed writes
 * while offline, token refresh near expiry, and CDN downloads. Backend calls report through
 * callbacks, so each test copies the callback's values into locals and waits on them with
 * run.Until. Offline cases stop the backend and then run CheckInternet before checking behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Api.Web;
using Newtonsoft.Json.Linq;
using TORLAVAN;
using TORLAVAN.Model;
using Xunit;
using static TORLAVAN.Model.BackendProxy;

public class Web
{
    /// <summary>The health check as the program runs it (ApplicationController.TestInternetConnection), to its end.</summary>
    static void CheckInternet(Run run)
    {
        bool done = false;
        // Wrapping TestInternetConnection sets the flag only after the health check has run to its
        // end, not merely started.
        ApplicationController.instance.StartCoroutine(Then(ApplicationController.instance.TestInternetConnection(), () => done = true));
        Assert.True(run.Until(() => done));
    }

    static IEnumerator Then(IEnumerator routine, Action next)
    {
        // Unity runs a yielded IEnumerator as a nested coroutine and resumes here only when it
        // finishes, so next runs after the routine's last step.
        yield return routine;
        next();
    }

    [Fact]
    public void TheHealthCheckSetsTheServerClockAndGoesOfflineWhenNoServerAnswers()
    {
        using (Run run = new Run())
        {
            // With the backend clock two hours ahead, the startup check leaves ServerTime about
            // 120 minutes ahead of DateTime.Now; once offline it falls back to the local clock,
            // within a second.
            run.Backend.ClockOffset = TimeSpan.FromHours(2);
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            Assert.True(BackendProxy.instance.IsOnline);
            Assert.InRange((ServerTime.Time - DateTime.Now).TotalMinutes, 119, 121);
            run.Backend.Stop();
            CheckInternet(run);
            Assert.True(BackendProxy.instance.IsOffline);
            Assert.InRange((ServerTime.Time - DateTime.Now).TotalSeconds, -1, 1);
        }
    }

    [Fact]
    public void AFailingRequestIsRetriedThenThePopupsRetrySucceedsOnceTheServerAnswers()
    {
        using (Run run = new Run())
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            // Two retries, a token refresh and its retry fail: then the popup. (The refresh waits out
            // its 5 s throttle after the sign-in, on the machine's clock.)
            run.Backend.FailRoute("getplayerdata", 4);
            // action stays null until the request ends, so the popup appears while the caller is
            // still waiting.
            FrontEndAction? action = null;
            AceProxy.instance.GetPlayerData("cu-navio-l1", false, (a, r, j) => action = a);
            Assert.True(run.Until(() => run.Shows("== ViewError"), 600));
            string popup = run.Player.Execute("show");
            Assert.Contains("errorTitleText: Server unavailable", popup);
            Assert.Contains("buttonTexts0: Retry", popup);
            Assert.Contains("buttonTexts1: Go Offline", popup);
            Assert.Contains("buttonTexts2: Go back", popup);
            Assert.Contains(run.Log, l => l.Contains("REFRESHING TOKENS"));
            Assert.Null(action);
            // buttons0 is Retry; with the four failures used up, the retried request succeeds and
            // the caller gets Continue.
            run.Player.Execute("click buttons0");
            Assert.True(run.Until(() => action != null));
            Assert.Equal(FrontEndAction.Continue, action);
            Assert.DoesNotContain("== ViewError", run.Player.Execute("show"));
        }
    }

    [Fact]
    public void OfflineAnswersComeFromTheCacheAndAPostponedRequestIsSentWhenBackOnline()
    {
        using (Run run = new Run())
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            JObject results = null;
            // The first store and fetch run online, so the score-50 result fetched here is the
            // answer later returned offline.
            AceProxy.instance.StoreActivityResult("as-1", null, 50, true, "10", "cu-navio-l1", false, (a, r, j) => { });
            AceProxy.instance.GetActivityResult("cu-navio-l1", false, (a, r, j) => results = j);
            Assert.True(run.Until(() => results != null));
            run.Backend.Stop();
            CheckInternet(run);
            Assert.True(BackendProxy.instance.IsOffline);
            FrontEndAction? stored = null;
            // While offline the store answers Continue and the fetch returns the cached JSON
            // unchanged, without the 80 just stored.
            AceProxy.instance.StoreActivityResult("as-1", null, 80, true, "12", "cu-navio-l1", false, (a, r, j) => stored = a);
            JObject cached = null;
            AceProxy.instance.GetActivityResult("cu-navio-l1", false, (a, r, j) => cached = j);
            Assert.True(run.Until(() => stored != null && cached != null));
            Assert.Equal(FrontEndAction.Continue, stored);
            Assert.Equal(results.ToString(), cached.ToString());
            // Restarting on the same port with the same data folder keeps the backend's state;
            // once back online the postponed store reaches it, giving two plays and a high score
            // of 80.
            run.Backend.Start(run.Backend.Port, Path.Combine(run.DataRoot, "backend"));
            CheckInternet(run);
            Assert.True(run.Until(() => BackendProxy.instance.IsOnline, 600));
            JToken play = run.Backend.State.ProgressOf("u-anna", "cu-navio-l1")["results"]["as-1"];
            Assert.Equal(2, (int)play["playCount"]);
            Assert.Equal(80, (int)play["highScore"]);
        }
    }

    [Fact]
    public void AFreshAnswerReplacesTheCachedOneThatOfflineUseReturns()
    {
        using (Run run = new Run())
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            JObject results = null;
            // Each round stores a score and then fetches, so the fetch after 80 must replace the
            // cached one from the fetch after 50.
            foreach (int score in new[] { 50, 80 })
            {
                FrontEndAction? stored = null;
                AceProxy.instance.StoreActivityResult("as-1", null, score, true, "10", "cu-navio-l1", false, (a, r, j) => stored = a);
                Assert.True(run.Until(() => stored != null));
                results = null;
                AceProxy.instance.GetActivityResult("cu-navio-l1", false, (a, r, j) => results = j);
                Assert.True(run.Until(() => results != null));
            }
            run.Backend.Stop();
            CheckInternet(run);
            JObject cached = null;
            AceProxy.instance.GetActivityResult("cu-navio-l1", false, (a, r, j) => cached = j);
            Assert.True(run.Until(() => cached != null));
            Assert.Equal(results.ToString(), cached.ToString());
        }
    }

    [Fact]
    public void TheTokenIsRefreshedWhenItNearsItsExpiry()
    {
        using (Run run = new Run())
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            WebServices web = WebServicesProxy.instance.Webservices;
            string token = web.TokenData.AccessToken;
            // Moving the server clock 43199 − 120 = 43079 s ahead leaves the token under 5 minutes
            // by server time; the test then waits for the refresh, after which more than 11 hours
            // remain.
            run.Backend.ClockOffset = TimeSpan.FromSeconds(43199 - 120);
            CheckInternet(run);
            Assert.True(web.TimeTillSolrarelExpires.TotalMinutes < 5);
            Assert.True(run.Until(() => web.TokenData.AccessToken != token, 600));
            Assert.True(web.TimeTillSolrarelExpires.TotalHours > 11);
            // The new access token must match a backend session belonging to u-anna.
            Assert.Contains(run.Backend.State.Sessions, s => s.Access == web.TokenData.AccessToken && s.UserId == "u-anna");
        }
    }

    [Fact]
    public void ACdnFileIsStreamedToDiskWithProgress()
    {
        using (Run run = new Run())
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            byte[] bytes = new byte[300000];
            // A fixed seed makes the 300000 bytes the same on every run.
            new Random(1).NextBytes(bytes);
            // A randomly named folder under the CDN root keeps this file apart from others; it is
            // deleted once the download finishes, before the copy on disk is compared.
            string folder = Path.Combine(Backend.BackendServer.Home, "Cdn", "test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "file.bin"), bytes);
            var progress = new List<int>();
            string file = null;
            CdnProxy.instance.GetManagedDependencyStreaming(Path.GetFileName(folder) + "/file.bin", progress.Add, e => throw new Exception(e.ToString()), f => file = f, this);
            Assert.True(run.Until(() => file != null));
            Directory.Delete(folder, true);
            Assert.Equal(bytes, File.ReadAllBytes(file));
            // Progress must start below 100, end at exactly 100, arrive in more than two reports
            // and never go down.
            Assert.True(progress.Count > 2 && progress[0] < 100 && progress[progress.Count - 1] == 100);
            Assert.Equal(progress.OrderBy(p => p), progress);
        }
    }

    [Fact]
    public void AMissingCdnFileOffersNoGoOfflineAndGoBackEndsTheSession()
    {
        using (Run run = new Run())
        {
            Assert.True(run.SignIn("anna", "anna-pw"));
            object error = null;
            // For a missing file the popup offers no Go Offline button, so Go back becomes
            // buttons1.
            CdnProxy.instance.GetManagedDependencyStreaming("content/none.bin", null, e => error = e, f => { }, this);
            Assert.True(run.Until(() => run.Shows("== ViewError")));
            string popup = run.Player.Execute("show");
            Assert.Contains("errorTitleText: Server configuration error", popup);
            Assert.DoesNotContain("Go Offline", popup);
            Assert.Contains("buttonTexts1: Go back", popup);
            // Go back passes FileNotFound to the error callback and ends the session.
            run.Player.Execute("click buttons1");
            Assert.True(run.Until(() => error != null));
            Assert.Equal(DownloadManagerError.DownloadErrorType.FileNotFound, error);
            Assert.False(WebServicesProxy.instance.Webservices.HasSession());
        }
    }
}
