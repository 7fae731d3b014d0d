/*
 * Exercises the teacher's in-lesson tools end to end. Each test starts a lesson or a signed-in
 * session through Run, drives the UI with text commands sent to run.Player, and checks scene
 * objects and the text dump that "show" returns. OpenBook needs a lesson with the control bar on
 * screen. Child and Xs turn scene objects into values the assertions can compare directly.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Book spreads, drawing tools and annotations, the class timer, the About page.</summary>
public class TeacherTools
{
    /// <summary>In the lesson Teach() plays, the control bar's Books button, then the book in its popup.</summary>
    static OverlayBookSpreadView OpenBook(Run run)
    {
        run.Player.Execute("click toolBooks");
        run.Player.Execute("click bookButtonPopupPrefab(Clone)");
        // Gives the spread view 0.3 s to appear before it is looked up; FindObjectOfType returns
        // null while no active object of that type exists.
        run.Player.Execute("wait 0.3");
        return Object.FindObjectOfType<OverlayBookSpreadView>();
    }

    /// <summary>
    /// The true argument includes inactive children, so hidden objects such as the tooltip can
    /// still be found and checked for activeSelf. First throws if no child has exactly that name,
    /// which fails the test there.
    /// </summary>
    static T Child<T>(Component parent, string name) where T : Component
    {
        return parent.GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    /// <summary>
    /// Path points are scaled by Screen.width, so they are stored as fractions of the screen width;
    /// rounding removes float noise, e.g. 0.05 on a 2000-pixel-wide screen gives 100.
    /// </summary>
    static float[] Xs(TeacherBrushAnnotation stroke)
    {
        return stroke.Path.Select(p => Mathf.Round(p.x * Screen.width)).ToArray();
    }

    [Fact]
    public void AMaskAndAPenStrokeAreDraggedTheStrokeUndoneAndRedoneAndTheSlideSavedAndLoadedBack()
    {
        // On a machine that writes numbers with a decimal comma.
        CultureInfo before = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // A clone of the invariant culture with the comma and dot swapped, so any number formatted
        // or parsed through the current culture uses a comma as its decimal point; the save and
        // reload below must still give the same values.
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        // Setting DefaultThreadCurrentCulture as well covers threads started later, not just the
        // test's own; the finally block restores both even when an assertion throws.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = comma;
        try
        {
            using (Run run = Classroom.Teach())
            {
                OpenBook(run);
                run.Player.Execute("click toolToggleButton");
                run.Player.Execute("click maskButton");
                run.Player.Execute("wait 0.2");
                TeacherMaskAnnotation mask = Object.FindObjectOfType<TeacherMaskAnnotation>();
                // The mask opens as a 540-pixel square centred on 960,540: 960 − 270 = 690 and 540
                // − 270 = 270.
                Assert.Equal(new Rect(690, 270, 540, 540), mask.MaskRect);
                Assert.True(Child<Transform>(mask, "invertedBackground").gameObject.activeSelf);
                // Dragging from 960,540 to 1060,500 moves x by +100 (690 → 790) while y goes from
                // 270 to 310, so MaskRect's y grows as the pointer's y falls.
                run.Player.Execute("drag Annotation 960 540 1060 500");
                Assert.Equal(new Rect(790, 310, 540, 540), mask.MaskRect);

                // A point every 10 pixels of the drag's four 15-pixel moves, the last again at the end.
                run.Player.Execute("click penButton");
                run.Player.Execute("drag surface 100 100 160 100");
                run.Player.Execute("wait 0.2");
                Assert.Equal(new[] { 100f, 115f, 130f, 145f, 160f, 160f }, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()));
                run.Player.Execute("click undoButton");
                // After undo no active stroke remains in the scene; redo brings one back with all
                // six points.
                Assert.Null(Object.FindObjectOfType<TeacherBrushAnnotation>());
                run.Player.Execute("click redoButton");
                Assert.Equal(6, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()).Length);

                // Closing the drawing tools writes the slide's annotations to the cache file read
                // next, with the mask's moved x stored as the quoted string "790".
                run.Player.Execute("click drawingToolsPrefab(Clone)/activeToolsParent/closeButton");
                string saved = File.ReadAllText(Path.Combine(ApplicationProxy.instance.CacheDataPath, "TempData", "SlideAnnotations", "set-10AB"));
                Assert.Contains("TeacherBrushAnnotation", saved);
                Assert.Contains("\"MaskRectX\":\"790\"", saved);
                // Closing the book must leave no annotation object, so the checks after reopening
                // can only pass if the book restores them from the saved file.
                run.Player.Execute("click CloseButton");
                run.Player.Execute("wait 0.2");
                Assert.Null(Object.FindObjectOfType<BaseAnnotation>());
                OpenBook(run);
                Assert.Equal(new[] { 100f, 115f, 130f, 145f, 160f, 160f }, Xs(Object.FindObjectOfType<TeacherBrushAnnotation>()));
                Assert.Equal(new Rect(790, 310, 540, 540), Object.FindObjectOfType<TeacherMaskAnnotation>().MaskRect);
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
            CultureInfo.DefaultThreadCurrentCulture = null;
        }
    }

    [Fact]
    public void ABookSpreadPagesForwardToAPlaceholderAndZoomsBySliderButtonsAndWheel()
    {
        using (Run run = Classroom.Teach())
        {
            OverlayBookSpreadView view = OpenBook(run);
            Transform image = Child<Transform>(view, "imageRectTrans");
            string screen = run.Player.Execute("show");
            Assert.Contains("text: Activity Book, Meet the class, p. 4, 5", screen);
            // The page buttons stop at PageButtons1, labelled 2, so the book has two spreads.
            Assert.Contains("[button PageButtons1] \"2\"", screen);
            Assert.DoesNotContain("PageButtons2", screen);
            // The page the lesson's download fetched from the CDN: a blank 160x100 spread, fitted to the view.
            Assert.Equal(new Vector2(160, 100), ((RectTransform)image).sizeDelta);
            Assert.Equal(1f, image.localScale.x);

            // On the last spread NextButton is gone and PreviousButton shows; that page has no
            // image, so the view shows its not-found texture.
            run.Player.Execute("click NextButton");
            screen = run.Player.Execute("show");
            Assert.Contains("text: Activity Book, Meet the class, p. 9", screen);
            Assert.Contains("[button PreviousButton]", screen);
            Assert.DoesNotContain("[button NextButton]", screen);
            Assert.Equal("BookSpreadNotFound(Clone)", Child<RawImage>(view, "image").texture.name);

            run.Player.Execute("click PageButtons0");
            Assert.Equal(1f, image.localScale.x);
            // Typing 1 into the slider sets scale 3, and the first zoom also shows the tooltip and
            // records the zoom in PlayerPrefs under the signed-in user's id.
            run.Player.Execute("type slider 1");
            Assert.Equal(3f, image.localScale.x);
            Assert.True(Child<Transform>(view, "ToolTipPopup").gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt(UserProxy.instance.authedUserID + "_HasEverZoomed"));
            // While zoomed in, the drawing tools toggle shows as disabled; after the reset it is
            // enabled again.
            Assert.Contains("[button toolToggleButtonDisabled]", run.Player.Execute("show"));
            // zoomOut steps 0.25 (3 → 2.75); one downward wheel notch then takes 0.5 (2.75 →
            // 2.25).
            run.Player.Execute("click zoomOut");
            Assert.Equal(2.75f, image.localScale.x);
            // The wheel zooms about the pointer, off the centre; a reset centres the page again.
            Input.SetMousePosition(new Vector3(300, 200, 0));
            Input.SetMouseScrollDelta(new Vector2(0, -1));
            // Advancing the player by 0.1 s lets the view read the injected pointer position and
            // scroll delta.
            run.Player.Step(0.1f);
            Assert.Equal(2.25f, image.localScale.x);
            Assert.NotEqual(Vector3.zero, image.localPosition);
            run.Player.Execute("click zoomReset");
            Assert.Equal(1f, image.localScale.x);
            Assert.Equal(Vector3.zero, image.localPosition);
            Assert.DoesNotContain("toolToggleButtonDisabled", run.Player.Execute("show"));
        }
    }

    [Fact]
    public void TheControlBarTimerIsSetStartedAndExpires()
    {
        using (Run run = Classroom.Teach())
        {
            run.Player.Execute("click toolTeacherTimer");
            // Start stays disabled while the time is 00:00; one secondsPlus sets 00:01 and enables
            // it.
            Assert.Contains("[button startButton] (disabled)", run.Player.Execute("show"));
            run.Player.Execute("click secondsPlus");
            run.Player.Execute("click startButton");
            string screen = run.Player.Execute("show");
            Assert.Contains("minuteDigits0: 0\n  minuteDigits1: 0\n  secondDigits0: 0\n  secondDigits1: 1", screen);
            // The start button leaves the dump once the timer runs.
            Assert.DoesNotContain("startButton", screen);

            // It counts down on the wall clock (DateTime.Now), not on the frames: a second passes.
            TimerTool tool = Object.FindObjectOfType<TimerTool>();
            // Waits, with a bound of 600, for the alarm animator's expired flag; at expiry the
            // digits read 00:00 and the audio source holds the end sound.
            Assert.True(run.Until(() => Child<Animator>(tool, "alarmAnimator").GetBool("expired"), 600));
            Assert.Contains("secondDigits0: 0\n  secondDigits1: 0", run.Player.Execute("show"));
            Assert.Equal("endSound", Child<AudioSource>(tool, "timerAudioSource").clip.name);
        }
    }

    /// <summary>The header's About opens the app's about page; a quit from a view with a header logs no exception.</summary>
    [Fact]
    public void AboutShowsTheAppsPageAndAQuitFromTheHeadersViewsLogsNoException()
    {
        // run is declared outside the using so its Log can be read after disposal, including
        // anything logged while the Run shut down.
        Run run;
        using (run = new Run())
        {
            run.Backend.GiveSubscription("tom", "b-navio-l1");
            Assert.True(run.SignIn("tom", "tom-pw"));
            // Closes the popup shown after sign-in before the profile button is used.
            run.Player.Execute("click closePopupButton");
            run.Player.Execute("click ProfileButton");
            run.Player.Execute("click AboutButton");
            // The about view and its page arrive asynchronously, so the wait covers both the view
            // and the page path.
            Assert.True(run.Until(() => run.Shows("== ViewAboutWebView") && run.Shows("page: /ace/TORLAVAN/AboutThisApp")));
            run.Player.Execute("click backButton");
            Assert.True(run.Until(() => !run.Shows("== ViewAboutWebView")));
        }
        Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
    }
}
