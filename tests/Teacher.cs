/*
 * Runs teacher flows end to end. SignedIn gives a user the level-1 subscription, signs in and
 * reaches the class select; Menu builds on it, picks Class 1A and clicks one class menu button.
 * The tests then drive the dashboard, lesson plans, unit downloads, student play with the child
 * lock, settings, the profile menu and USB creation. They check views, proxy state, opened URLs,
 * PlayerPrefs and files. Some steps press game objects found with Child through Run.Press, or step
 * frames directly, to act on a specific row's icons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORLAVAN.Classroom.Model;
using TORLAVAN.RCF;
using TORLAVAN.Model;
using TORLAVAN.Teacher.View.Dashboard;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Teacher dashboard, downloads and USB editions.</summary>
public class Teacher
{
    /// <summary>The user, given the course's bundle, signs in and reaches the class select past the new-content popup.</summary>
    static Run SignedIn(string user = "tom")
    {
        Run run = new Run();
        run.Backend.GiveSubscription(user, "b-navio-l1");
        // Each seeded user's password is the user name followed by -pw.
        Assert.True(run.SignIn(user, user + "-pw"));
        run.Player.Execute("click closePopupButton");
        Assert.True(run.Until(() => run.Location == "ViewClassSelect"));
        return run;
    }

    /// <summary>Tom picks Class 1A and opens its menu's button.</summary>
    static Run Menu(string button)
    {
        Run run = SignedIn();
        run.Player.Execute("click buttonSelect");
        Assert.True(run.Until(() => run.Location == "ViewClassMenu"));
        run.Player.Execute("click " + button);
        return run;
    }

    /// <summary>
    /// Finds a child of parent by name and returns its GameObject. transform.Find returns null for
    /// an unknown name, so .gameObject then throws.
    /// </summary>
    static GameObject Child(Component parent, string name) => parent.transform.Find(name).gameObject;

    /// <summary>
    /// Joins relative under RCFConstants.ContentPath, the folder checked for downloaded unit files.
    /// </summary>
    static string ContentFile(string relative) => Path.Combine(RCFConstants.ContentPath, relative);

    [Fact]
    public void ATeacherPicksAClassAndItsMenuOpensTheSubscribedResources()
    {
        using (Run run = SignedIn())
        {
            string classes = run.Player.Execute("show");
            // This user sees two classes and no USB button. The USB test signs in a different user
            // who has one.
            Assert.Contains("_classTitle: Classes (2)", classes);
            Assert.Contains("_pupilCount: 2 pupils", classes);
            Assert.DoesNotContain("[button usb]", classes);
            run.Player.Execute("click buttonSelect");
            Assert.True(run.Until(() => run.Location == "ViewClassMenu"));
            Assert.Equal("c-1a", ClassProxy.instance.CurrentClass.ClassId);
            string menu = run.Player.Execute("show");
            foreach (string label in new[] { "Teach Lessons", "Student's App", "Resource Bank", "Test Generator", "Teacher's eBook" })
                Assert.Contains("\"" + label + "\"", menu);
            Assert.DoesNotContain("_buttonMagicPhonics", menu);
            // opened counts the URLs already recorded, so only those opened by the four clicks
            // below are read.
            int opened = Application.OpenedURLs.Count;
            foreach (string button in new[] { "_buttonResourceBank", "_buttonEnhancedTeacherEbook", "_buttonProgressTracker", "_buttonTestGenerator" })
                run.Player.Execute("click " + button);
            // The test generator's launch opens its page only on iOS, macOS and Android: its button comes back once answered.
            Assert.True(run.Until(() => Application.OpenedURLs.Count == opened + 3 && !run.Shows("(disabled)")));
            // Skip leaves only the new URLs, in click order: resource bank, eBook, progress
            // tracker.
            string[] urls = Application.OpenedURLs.Skip(opened).ToArray();
            Assert.Contains("/mec/UserAccessControlService/Account/Redirect/converged?contentUnitId=rb-navio-l1&accesstoken=", urls[0]);
            Assert.Contains("/epub/login?book=eb-navio-l1&layout=Fixed&launcher=SOLRAREL&accesstoken=", urls[1]);
            Assert.EndsWith("/portal/ProgressTracker?classId=c-1a", urls[2]);
        }
    }

    [Fact]
    public void LessonPlansListTheUnitsAndPlayALessonIntoTheClassroom()
    {
        using (Run run = Menu("_buttonTeachLessons"))
        {
            Assert.True(run.Until(() => run.Location == "ViewLessonPlans"));
            // Nothing was played: the first unit is expanded with its lessons.
            string plans = run.Player.Execute("show");
            Assert.Contains("_textUnitName: Unit 1: Hello", plans);
            Assert.Contains("_textLessonNumber: Meet the class", plans);
            // The first unit's lesson container holds a lesson plan row, which is what being
            // expanded means here.
            Assert.NotNull(Object.FindObjectOfType<ComponentLessonPlanUnit>().containerLessons.GetComponentInChildren<ComponentLessonPlan>());
            // A lesson not yet downloaded downloads first, then plays.
            run.Player.Execute("click startLessonButton");
            // The first click only downloads, and the view stays on ViewLessonPlans. A later click
            // plays the lesson.
            Assert.True(run.Until(() => run.Shows("[button downloadedIcon]")));
            Assert.Equal("ViewLessonPlans", run.Location);
            // Collapsed and expanded again, the unit lists its lesson in the pooled row.
            run.Player.Execute("click mainButtons0");
            run.Player.Execute("wait 1");
            run.Player.Execute("click mainButtons0");
            var shown = new List<string>();
            // From here on, each shown view's name is recorded, so the checks below can count how
            // often the classroom module view appears.
            Object.FindObjectOfType<UView.ViewController>().EventShowStart += (c, view, mode) => shown.Add(view.Name);
            run.Player.Execute("click startLessonButton");
            Assert.True(run.Until(() => shown.Contains("ViewClassroomModule") && ClassLessonProxy.instance.currentLesson != null));
            run.Player.Execute("wait 1");
            // A second after it opened, the classroom module has still been shown exactly once.
            Assert.Single(shown, "ViewClassroomModule");
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
            Assert.Equal("Meet the class", ClassLessonProxy.instance.currentLesson.title);
            // PlayerPrefs holds unit-1 under the key cu-tom once the lesson has played.
            Assert.Equal("unit-1", PlayerPrefs.GetString("cu-tom"));
        }
    }

    [Fact]
    public void AUnitIsDownloadedPausedResumedAndDeleted()
    {
        using (Run run = Menu("_buttonTeachLessons"))
        {
            Assert.True(run.Until(() => run.Shows("[button notDownloadedIcon]")));
            ComponentLessonPlanUnit unit = Object.FindObjectOfType<ComponentLessonPlanUnit>();
            // The row shows its state every 15th frame (the first unit on frames 0, 15, ...): download on the frame before.
            while (Time.frameCount % 15 != 14)
                run.Player.Step(0.1f);
            // The press starts the download. One step later the row has refreshed to the
            // in-progress icon.
            Run.Press(Child(unit, "notDownloadedIcon"));
            run.Player.Step(0.1f);
            Assert.True(Child(unit, "inProgressIcon").activeSelf);
            // Pressing the in-progress icon pauses the download. After two seconds the row shows
            // not downloaded again, and set-1 has no files.
            Run.Press(Child(unit, "inProgressIcon"));
            run.Player.Execute("wait 2");
            Assert.True(Child(unit, "notDownloadedIcon").activeSelf);
            Assert.False(File.Exists(ContentFile("content/set-1/index.html")));
            // Pressing again resumes until the downloaded icon shows and set-2's files exist.
            Run.Press(Child(unit, "notDownloadedIcon"));
            Assert.True(run.Until(() => Child(unit, "downloadedIcon").activeSelf));
            Assert.True(File.Exists(ContentFile("content/set-2/index.html")));
            // Pressing the downloaded icon shows the unit's size, 2 KB, with a delete button.
            Run.Press(Child(unit, "downloadedIcon"));
            Assert.Contains("sizeText: (2 KB)", run.Player.Execute("show"));
            run.Player.Execute("click deleteButton");
            Assert.True(run.Until(() => Child(unit, "notDownloadedIcon").activeSelf));
            // After deletion the proxy reports NeedsDownload and the files are gone.
            Assert.Equal(DownloadMode.NeedsDownload, UnitVODownloadProxy.instance.GetDownloadVO(unit.UnitVO).State);
            Assert.False(File.Exists(ContentFile("content/set-2/index.html")));
        }
    }

    [Fact]
    public void PlayingAsStudentWithTheChildLockLogsOutWhenLeft()
    {
        using (Run run = Menu("_buttonStudentPractice"))
        {
            Assert.True(run.Until(() => run.Location == "ViewPractise"));
            Assert.NotNull(Object.FindObjectOfType<TORLAVAN.Islands.UnitArea>());
            run.Player.Execute("click playAsTeacherButton");
            // yesChildLockButton turns on both TeacherChildLockEnabled and IsTeacherAsStudent.
            // With the lock on, logout from the units settings goes to ViewLogin and clears
            // AuthedUser, unlike the no-lock path, which returns to the class menu.
            run.Player.Execute("click yesChildLockButton");
            Assert.True(run.Until(() => run.Location == "ViewUnits"));
            Assert.True(UserProxy.instance.TeacherChildLockEnabled && UserProxy.instance.IsTeacherAsStudent);
            run.Player.Execute("click _buttonSettings");
            run.Player.Execute("click _buttonLogout");
            Assert.True(run.Until(() => run.Location == "ViewLogin"));
            Assert.Null(UserProxy.instance.AuthedUser);
        }
    }

    [Fact]
    public void SettingsKeepTheNameOrderAndAnUnconfirmedResolutionReverts()
    {
        using (Run run = Menu("ProfileButton"))
        {
            run.Player.Execute("click SettingsButton");
            run.Player.Execute("click AfterLastName");
            // AfterLastName turns ShowFirstBeforeLastName off.
            Assert.False(GeneralSettingsProxy.instance.ShowFirstBeforeLastName);
            foreach (string button in new[] { "FullScreenToggle", "_buttonResolutionPrev", "_buttonApply" })
                run.Player.Execute("click " + button);
            // Leaving full screen and stepping the resolution back once from 1920 gives 1600x900
            // windowed.
            Assert.True(Screen.width == 1600 && !Screen.fullScreen);
            Assert.True(run.Shows("_currentResolution: 1600x900"));
            // After 9.5 seconds the countdown shows 1 second left. One more second without
            // confirming reverts to 1920 full screen.
            run.Player.Execute("wait 9.5");
            Assert.Contains("_textMessage: Keep these display settings? They go back in 1 seconds.", run.Player.Execute("show"));
            run.Player.Execute("wait 1");
            Assert.False(run.Shows("== OverlayResolutionConfirm"));
            Assert.True(Screen.width == 1920 && Screen.fullScreen);
            // Confirmed, the new resolution stays.
            foreach (string button in new[] { "_buttonResolutionPrev", "_buttonApply", "_buttonConfirm" })
                run.Player.Execute("click " + button);
            // Confirmed, 1600 still holds after 11 seconds, longer than the revert countdown, and
            // no confirm overlay is left.
            run.Player.Execute("wait 11");
            Assert.True(Screen.width == 1600 && !run.Shows("== OverlayResolutionConfirm"));
        }
    }

    [Fact]
    public void TheProfileMenuAsksBeforeLoggingOutOrQuitting()
    {
        using (Run run = Menu("ProfileButton"))
        {
            run.Player.Execute("click LogOutButton");
            Assert.True(run.Shows("== OverlayLogoutConfirm"));
            // _buttonRevert cancels: the overlay closes, the view stays ViewClassMenu and the user
            // is still signed in.
            run.Player.Execute("click _buttonRevert");
            Assert.True(run.Until(() => !run.Shows("== OverlayLogoutConfirm")));
            Assert.Equal("ViewClassMenu", run.Location);
            Assert.NotNull(UserProxy.instance.AuthedUser);
            run.Player.Execute("click QuitButton");
            run.Player.Execute("click _buttonConfirm");
            // The confirmed quit is seen through Engine.QuitRequested.
            Assert.True(Engine.QuitRequested);
        }
    }

    [Fact]
    public void AUsbStickIsWrittenToTheDriveWithItsInstallCount()
    {
        // A random folder under the temp path serves as the drive, so runs do not share files.
        string drive = Path.Combine(Path.GetTempPath(), "program-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(drive);
        // The variable is set before the Run starts and cleared after the using block.
        Environment.SetEnvironmentVariable("PROGRAM_USB_DRIVE", drive);
        using (Run run = SignedIn("sam"))
        {
            run.Player.Execute("click usb");
            Assert.True(run.Until(() => run.Shows("[button SelectUSBButton]\n")));
            Assert.True(run.Shows("_textLessonNumber: Stand-in USB drive (available: ?gb) / " + drive + "/"));
            // More than 25 installs is refused.
            run.Player.Execute("type numberOfInstallsInput 26");
            run.Player.Execute("click SelectUSBButton");
            Assert.True(run.Until(() => run.Shows("Maximum number of installs is 25")));
            // buttons0 dismisses the limit error, and 5 installs is accepted.
            run.Player.Execute("click buttons0");
            run.Player.Execute("type numberOfInstallsInput 5");
            run.Player.Execute("click SelectUSBButton");
            // The level is downloaded, then ticked.
            run.Player.Execute("click startLessonButton");
            Assert.True(run.Until(() => run.Shows("[button downloadedIcon]")));
            run.Player.Execute("click startLessonButton");
            run.Player.Execute("click CreateUSBButton");
            run.Player.Execute("click buttonPlatform");
            run.Player.Execute("click nextButton");
            // The content is zipped and copied on threads of its own, which wait ten seconds of real time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!run.Shows("== OverlayUSBCompleted") && clock.Elapsed.TotalSeconds < 60)
                run.Player.Execute("wait 0.1");
            Assert.Contains("completedText: USB created successfully for 'Linux32'. / Duration: ", run.Player.Execute("show"));
            // Decoded reads a file on the drive as base64 and returns its UTF-8 text. Each .dat
            // file checked below is read this way.
            string Decoded(string file) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(drive, file))));
            // The device token holds the selected drive's serial number, and installation.dat
            // holds the install count typed earlier.
            Assert.Equal(USBSettingsProxy.instance.SelectedDrive.SerialNumber, Decoded("devicetoken.dat"));
            Assert.Equal("5", Decoded("installation.dat"));
            Assert.Contains("cu-navio-l1", Decoded("content/manifests/usbsubscriptions.dat"));
            foreach (string file in new[] { "README.txt", "content/manifests/cu-navio-l1.dat", "content/rcf/rcf/1.0/rcf.js" })
                Assert.True(File.Exists(Path.Combine(drive, file)), file);
            // compressed_content must hold at least one zip.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(drive, "compressed_content"), "*.zip"));
        }
        Environment.SetEnvironmentVariable("PROGRAM_USB_DRIVE", null);
    }
}
