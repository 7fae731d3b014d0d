using System.IO;
using System.Linq;
using Analytics;
using TORLAVAN.IXVALIN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Misc
{
    [Fact]
    public void TheScreenViewsClicksAndSessionOfASignInReachTheAnalyticsCache()
    {
        using (Run run = new Run())
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            int before = AnalyticsCache.Hits.Count;
            Assert.True(run.SignIn("anna", "anna-pw"));
            var hits = AnalyticsCache.Hits.Skip(before).ToList();
            Assert.Contains(hits, h => h.kind == "event" && (string)h.fields["label"] == "OIDC Sign In" && (string)h.fields["screen"] == "Show OIDCRedirectScreen");
            Assert.Contains(hits, h => h.kind == "screenview" && (string)h.fields["screen"] == "OIDC login page");
            Assert.Contains(hits, h => h.kind == "session" && (string)h.fields["userId"] == UserProxy.instance.activeUserID && h.fields["userType"].Equals(Analytics.Analytics.UserType.Student));
        }
    }

    [Fact]
    public void LocalisedTextFollowsTheLanguageAndShowsTheDefaultForUnknownKeys()
    {
        using (Run run = new Run(withBackend: false))
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            run.Player.Execute("click buttonSignIn");
            const string noInternet = "errorText: No internet connection. Please connect to the internet and try again.";
            Assert.True(run.Until(() => run.Shows(noInternet)));
            LocalisedText error = Object.FindObjectsOfType<LocalisedText>().Single(t => t.Key == "[ERROR]oidc_no_internet");
            error.text = "stale";
            LocalisationController.instance.Load();
            Assert.True(run.Shows(noInternet));
            error.SetKey("noSuchKey");
            Assert.Equal(LocalisationController.kDefaultString, error.text);
        }
    }

    [Fact]
    public void TheSignCookieFlagOfTheCdnConfigHidesTheSignedCookieStepOfSignIn()
    {
        string file = Path.Combine(Backend.BackendServer.Home, "Cdn", "menuconfig", "meeplatform", "functionality_show_hide.json");
        string shipped = File.ReadAllText(file);
        try
        {
            File.WriteAllText(file, shipped.Replace("\"signCookie\":true", "\"signCookie\":false"));
            using (Run run = new Run())
            {
                Assert.True(run.Until(() => run.Shows("== ViewLogin")));
                Assert.True(run.SignIn("anna", "anna-pw"));
                Assert.False(FunctionalityShowHideProxy.CurrentFunctionalityShowHideComponents.SignCookie);
                Assert.DoesNotContain(run.Log, l => l.Contains("Set-Cookie"));
            }
        }
        finally
        {
            File.WriteAllText(file, shipped);
        }
    }
}
