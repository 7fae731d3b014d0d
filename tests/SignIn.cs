/*
 * Drives the app end to end through a Run, to check sign-in flows: wrong and right passwords, key
 * activation without a subscription, teacher and student paths, forced migration, staying logged
 * in, the update check and server failures. Commands typed through run.Player.Execute click and
 * type by element name, and run.Until waits for a condition, returning whether it came true. Each
 * test owns its Run in a using block. Backend setup (GiveSubscription, FailRoute, Edit) comes
 * before the sign-in, so the load that follows reads it. Tests that need a second start hand the
 * first run's DataRoot to a new Run.
 */
using System.IO;
using System.Linq;
using Xunit;

public class SignIn
{
    [Fact]
    public void ASeededUserSignsInToAppLoadAndAWrongPasswordShowsTheError()
    {
        using (Run run = new Run())
        {
            // SignIn returns false for the wrong password. The page error in the show output and
            // the ViewLogin location confirm that the attempt was refused and the app stayed on
            // the login view.
            Assert.False(run.SignIn("anna", "wrong"));
            Assert.Contains("page error: The user name or password is incorrect.", run.Player.Execute("show"));
            Assert.Equal("ViewLogin", run.Location);
            // The retry types the right credentials into the still-open form and clicks signin
            // directly. An okButton appears, and clicking it moves on to ViewAppLoad.
            run.Player.Execute("type username anna");
            run.Player.Execute("type password anna-pw");
            run.Player.Execute("click signin");
            Assert.True(run.Until(() => run.Shows("[button okButton]")));
            run.Player.Execute("click okButton");
            Assert.True(run.Until(() => run.Location == "ViewAppLoad"));
        }
    }

    [Fact]
    public void WithoutASubscriptionKeyActivationRefusesTheCodeAndBackAbortsTheLoad()
    {
        using (Run run = new Run())
        {
            // No GiveSubscription precedes this sign-in, so the user has no subscription and the
            // load stops at key entry, where the typed code is refused.
            Assert.True(run.SignIn("anna", "anna-pw"));
            run.Player.Execute("type inputKey ABCD1234EFGH5678");
            run.Player.Execute("click buttonNext");
            // the refusal comes after a token refresh, which the code holds back until five real seconds after sign-in
            Assert.True(run.Until(() => run.Shows("errorText: Something went wrong"), 900f));
            Assert.Equal("ViewAppLoad", run.Location);
            // Back from the refused activation aborts the load. The app returns to ViewLogin with
            // its sign-in button and logs the abort.
            run.Player.Execute("click backButton");
            Assert.True(run.Until(() => run.Location == "ViewLogin" && run.Shows("[button buttonSignIn]")));
            Assert.Contains(run.Log, l => l.Contains("User aborted key activation"));
        }
    }

    [Fact]
    public void ATeacherReachesTheClassesPlaysAsStudentAndLogsOutToTheStart()
    {
        using (Run run = new Run())
        {
            // With a subscription, the sign-in passes the new-content popup through
            // closePopupButton and lands on the class select, which lists Class 2B.
            run.Backend.GiveSubscription("tom", "b-navio-l1");
            Assert.True(run.SignIn("tom", "tom-pw"));
            run.Player.Execute("click closePopupButton");
            Assert.True(run.Until(() => run.Location == "ViewClassSelect"));
            Assert.Contains("_textTitle: Class 2B", run.Player.Execute("show"));
            // The clicks follow the screens in order: select the class, choose student practice,
            // play as teacher, then decline the child lock. The last click leads to ViewUnits.
            foreach (string button in new[] { "buttonSelect", "_buttonStudentPractice", "playAsTeacherButton", "noChildLockButton" })
                run.Player.Execute("click " + button);
            Assert.True(run.Until(() => run.Location == "ViewUnits"));
            // Without the child lock, logging out from the units settings returns to ViewClassMenu
            // rather than the login. Only the class menu's LogOutButton plus its confirm reaches
            // ViewLogin.
            run.Player.Execute("click _buttonSettings");
            run.Player.Execute("click _buttonLogout");
            Assert.True(run.Until(() => run.Location == "ViewClassMenu"));
            run.Player.Execute("click LogOutButton");
            run.Player.Execute("click _buttonConfirm");
            Assert.True(run.Until(() => run.Location == "ViewLogin"));
        }
    }

    [Fact]
    public void AStudentWithoutAClassJoinsOneByCodeAfterAnUnknownCodeIsRefusedAndGoesOnInIt()
    {
        using (Run run = new Run())
        {
            // This user has no class, so the load shows ViewClassMissing, where a class code can
            // be entered.
            run.Backend.GiveSubscription("cara", "b-navio-l1");
            Assert.True(run.SignIn("cara", "cara-pw"));
            run.Player.Execute("click joinClassButton");
            run.Player.Execute("type inputField WRONG123");
            run.Player.Step(0.1f);
            run.Player.Execute("click buttonJoinClass");
            // The unknown code leaves the user on ViewClassMissing with the invalid-code error.
            // The second code is then typed into the same field.
            Assert.True(run.Until(() => run.Shows("errorText: The code you have entered is invalid.")));
            run.Player.Execute("type inputField NAV2B567");
            run.Player.Step(0.1f);
            run.Player.Execute("click buttonJoinClass");
            // The wait ends once ViewClassMissing is gone. The backend state must then list the
            // user's id among the members of c-2b.
            Assert.True(run.Until(() => !run.Shows("== ViewClassMissing"), 900f));
            Assert.Contains("u-cara", run.Backend.State.Classes.Single(c => c.Id == "c-2b").Members);
            // the load goes on in the joined class, with its members
            Assert.True(run.Until(() => run.Log.Contains("Log Current class ID: c-2b")));
            // ClassProxy's classmates, loaded after joining, include the user's own id.
            Assert.Contains(TORLAVAN.Model.ClassProxy.instance.Classmates, s => s.id == "u-cara");
        }
    }

    [Fact]
    public void AStudentToBeMigratedGetsTheForceMigratePopupWhoseCloseLogsOut()
    {
        using (Run run = new Run())
        {
            run.Backend.GiveSubscription("dan", "b-navio-l1");
            // The sign-in runs as separate commands starting from buttonSignIn, instead of through
            // SignIn.
            foreach (string command in new[] { "click buttonSignIn", "type username dan", "type password dan-pw", "click signin" })
                run.Player.Execute(command);
            Assert.True(run.Until(() => run.Shows("== OverlayForceMigratePopup")));
            // A session is open while the force-migrate popup shows. Closing the popup must end
            // it, and that is how the logout is checked here.
            Assert.True(TORLAVAN.Model.WebServicesProxy.instance.Webservices.HasSession());
            run.Player.Execute("click closePopupButton");
            Assert.True(run.Until(() => !TORLAVAN.Model.WebServicesProxy.instance.Webservices.HasSession()));
        }
    }

    [Fact]
    public void StayLoggedInSignsInAgainOnANewStartAndOfflineAsTheStoredUser()
    {
        // data carries the first run's DataRoot out of its using block, so both later runs start
        // from the same stored files.
        string data;
        using (Run run = new Run())
        {
            run.Backend.GiveSubscription("tom", "b-navio-l1");
            // With stayLoggedIn set, the next Run on the same data root reaches ViewClassSelect
            // without any sign-in command.
            Assert.True(run.SignIn("tom", "tom-pw", stayLoggedIn: true));
            run.Player.Execute("click closePopupButton");
            Assert.True(run.Until(() => run.Location == "ViewClassSelect"));
            data = run.DataRoot;
        }
        using (Run run = new Run(dataRoot: data))
            Assert.True(run.Until(() => run.Location == "ViewClassSelect"));
        // withBackend: false starts with no server. Reaching ViewClassSelect anyway, with Offline
        // mode in the log, shows the stored user was used offline.
        using (Run run = new Run(withBackend: false, dataRoot: data))
        {
            Assert.True(run.Until(() => run.Location == "ViewClassSelect"));
            Assert.Contains(run.Log, l => l.Contains("Offline mode"));
        }
    }

    [Fact]
    public void TheUpdateCheckOffersAnOptionalUpdateBlocksAForcedOneAndReadsTheCachedVersionOffline()
    {
        string data;
        using (Run run = new Run())
        {
            // Both edits change the backend's version record for the app before the update check
            // reads it.
            run.Backend.Edit(s => s.AppVersion["NavioUnityApp"]["updateType"] = 1);
            run.Backend.Edit(s => s.AppVersion["NavioUnityApp"]["builds"]["linuxBuildNumberLatest"] = 2);
            Assert.True(run.Until(() => run.Shows("[button UpdateButton]")));
            // With a limit of 5, Until returns false when the condition never held. The assert
            // therefore proves that no Later button appeared and the app stayed on ViewAppStart.
            Assert.False(run.Until(() => run.Shows("[button LaterButton]") || run.Location != "ViewAppStart", 5f));
            data = run.DataRoot;
        }
        // The version file in the data root's rcf folder is rewritten before the offline start, so
        // the update check reads these values. With them the Later button is offered, and it leads
        // to ViewLogin.
        File.WriteAllText(Path.Combine(data, "rcf", "versionInfo.txt"), "{\"lincur\":\"2\",\"linmin\":\"0\"}");
        using (Run run = new Run(withBackend: false, dataRoot: data))
        {
            Assert.True(run.Until(() => run.Shows("[button LaterButton]")));
            run.Player.Execute("click LaterButton");
            Assert.True(run.Until(() => run.Location == "ViewLogin"));
        }
    }

    [Fact]
    public void AFailingClassCallShowsTheServerErrorPopupWhoseGoBackEndsOnTheLoginAndWhoseRetryGoesOn()
    {
        using (Run run = new Run())
        {
            run.Backend.GiveSubscription("anna", "b-navio-l1");
            // The same failing sign-in runs twice, answering the server error popup first with
            // buttons2 (Go back) and then with buttons0.
            foreach (string button in new[] { "buttons2", "buttons0" })
            {
                // FailRoute is armed again on each pass, before SignIn, so the groups call fails
                // in both passes.
                run.Backend.FailRoute("groups", 4);
                Assert.True(run.SignIn("anna", "anna-pw"));
                // the last try comes after a token refresh, which the code holds back until five real seconds after sign-in
                Assert.True(run.Until(() => run.Shows("errorTitleText: Server unavailable") && run.Shows("buttonTexts2: Go back"), 900f));
                run.Player.Execute("click " + button);
                // Go back ends on ViewLogin with no exception in the log. A second popup then
                // needs its buttons0 to finish.
                if (button == "buttons2")
                {
                    Assert.True(run.Until(() => run.Location == "ViewLogin"));
                    Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
                    // the class proxy's own "Some data could not be loaded", whose Go back aborts the load
                    run.Player.Execute("click buttons0");
                    Assert.True(run.Until(() => run.Location == "ViewLogin" && !run.Shows("== ViewError")));
                }
            }
            // After the buttons0 pass, the load goes on: the new-content popup appears and the
            // class proxy logs Loaded.
            Assert.True(run.Until(() => run.Shows("[button closePopupButton]")));
            Assert.Contains(run.Log, l => l.Contains("[TORLAVAN.Model.ClassProxy] Loaded"));
        }
    }

    [Fact]
    public void AFailingSubscriptionCallShowsTheTemporaryErrorWhoseCancelLogsOut()
    {
        using (Run run = new Run())
        {
            run.Backend.GiveSubscription("anna", "b-navio-l1");
            // Failing search calls make the subscription step show the temporary error overlay.
            // Its cancel logs out to ViewLogin.
            run.Backend.FailRoute("search", 100);
            Assert.True(run.SignIn("anna", "anna-pw"));
            Assert.True(run.Until(() => run.Shows("== OverlayTemporaryError")));
            run.Player.Execute("click cancelButton");
            Assert.True(run.Until(() => run.Location == "ViewLogin"));
        }
    }
}
