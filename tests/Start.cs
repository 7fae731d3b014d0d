/*
 * Checks that a start with no backend falls back to offline mode and ends on the login view,
 * showing the sign-in button and version, with no exception logged.
 */
using Xunit;

public class Start
{
    [Fact]
    public void WithNoServerTheStartGoesOfflineAndEndsOnTheLoginScreen()
    {
        using (Run run = new Run(withBackend: false))
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            string screen = run.Player.Execute("show");
            Assert.Contains("[button buttonSignIn]", screen);
            Assert.Contains("Version 1.0.0", screen);
            Assert.Contains("Log [ViewAppStart] Starting", run.Log);
            Assert.Contains(run.Log, l => l.Contains("Offline mode"));
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
        }
    }
}
