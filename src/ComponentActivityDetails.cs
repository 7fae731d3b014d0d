/*
 * Fills one notification row with its activity path, attempt and score, and tints its image by
 * viewed state. Its view button is wired to a caller-supplied action that also logs an analytics
 * click.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model.Services;
using System;
using TORLAVAN.Model;
using Analytics;

public class ComponentActivityDetails : MonoBehaviour
{
    [SerializeField] private Text activityDetailsNameText = null;
    [SerializeField] private Text attemptText = null;
    [SerializeField] private Button viewReadOnlyButton = null;
    [SerializeField] private Image activityImage = null;
    [SerializeField] private Color defaultColorForActivityImage;
    [SerializeField] private Color viewedColorForActivityImage;

    public void Setup(Action onClickViewReadOnlyButton, NotificationVO notification)
    {
        activityImage.color = notification.isViewed ? viewedColorForActivityImage : defaultColorForActivityImage;
        // Joins the three names with commas, e.g. "Unit 1, Lesson 2, Quiz".
        activityDetailsNameText.text = notification.unitName + ", " + notification.lessonName + ", " + notification.activityName;
        attemptText.text = LocalisationController.instance.GetString("Attempt") + " " + notification.attemptNo + ", " + LocalisationController.instance.GetString("Score") + " " + notification.userScore;
        // Each Setup call adds another listener without removing earlier ones. The caller's action
        // runs before the click is recorded.
        viewReadOnlyButton.onClick.AddListener(delegate
        {
            onClickViewReadOnlyButton();
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Activity Results");
        });
    }
}
