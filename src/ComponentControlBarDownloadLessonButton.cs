/*
 * A button that jumps to the neighbouring lesson in the current course, using the download base
 * class to show the target lesson's download state. Setup finds the target index from the current
 * lesson and the delta, and hides the whole object when that index falls outside the lesson list.
 * Clicking raises the static OnGoToLessonClicked and starts the target lesson. It then launches
 * the lesson's last activity when stepping back, or its first activity when stepping forward.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TORLAVAN.Teacher.View.Dashboard;

public class ComponentControlBarDownloadLessonButton : ComponentDownloadBase
{

    [SerializeField]
    private Button GotoLessonButton;

    int LessonIndexDelta;

    TORLAVAN.Model.Data.Content.LessonVO GotoLesson;

    /// <summary>
    /// Starts with an empty handler, so raising it works with no subscribers.
    /// </summary>
    public static event Action OnGoToLessonClicked = delegate{};

    /// <summary>
    /// Setup the UI with reference to the current lesson, Configure the lesson index delta to either 1 (goto next lesson) or -1 (goto previous lesson)
    /// </summary>
    public void Setup(TORLAVAN.Model.Data.Content.LessonVO currentLesson, int lessonIndexDelta)
    {
        
        LessonIndexDelta = lessonIndexDelta;

        int totalLessonCount = TORLAVAN.Model.CourseProxy.instance.CurrentCourse.Lessons.Count;
        int currentLessonIndex = TORLAVAN.Model.CourseProxy.instance.CurrentCourse.Lessons.IndexOf(currentLesson);
        // Example: index 0 with delta -1 gives -1 and hides the button. The last index with delta
        // +1 equals the count and also hides it. A lesson not in the list gives IndexOf -1 and
        // hides it too.
        int lessonToGoToIndex = currentLessonIndex + LessonIndexDelta;

        //Setup for next lesson data
        if(currentLessonIndex!= -1 && lessonToGoToIndex != -1 && lessonToGoToIndex < totalLessonCount)
        {
            GotoLesson = TORLAVAN.Model.CourseProxy.instance.CurrentCourse.Lessons[lessonToGoToIndex];
            var downloadVO = TORLAVAN.Model.UnitVODownloadProxy.instance.GetDownloadVO(GotoLesson);

            // Hands the target lesson's download record to the base class, with null as the first
            // argument and 0 as the third.
            Setup(null, downloadVO, 0);
            // Clearing first stops repeated Setup calls from stacking click handlers.
            GotoLessonButton.onClick.RemoveAllListeners();
            GotoLessonButton.onClick.AddListener(OnGotoLessonButtonClicked);
        }
        //Hide next lesson button
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnGotoLessonButtonClicked()
    {
        OnGoToLessonClicked?.Invoke();

        TORLAVAN.Classroom.Model.ClassLessonProxy.instance.StartLesson(GotoLesson);

        // A delta of 0 starts the lesson without launching any activity.
        if(LessonIndexDelta < 0)
        {
            TORLAVAN.Classroom.Model.ClassLessonProxy.instance.LaunchLastActivity();
        }
        else if (LessonIndexDelta > 0)
        {
            TORLAVAN.Classroom.Model.ClassLessonProxy.instance.LaunchIntialActivity();
        }
    }
}
