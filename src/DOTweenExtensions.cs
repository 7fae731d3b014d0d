/*
 * Adds a DOColor tween for any UI Graphic. The tween reads and writes the color through lambdas
 * and is tagged with the graphic as its target.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class DOTweenExtensions {

    public static Tweener DOColor(this Graphic target, Color endValue, float duration, bool snapping = false) {
        return DOTween.To(() => {
            return target.color;
        }, (x) => {
            target.color = x;
        }, endValue, duration).SetOptions(snapping).SetTarget(target);
    }

}
