/*
 * Moves and resizes one annotation's RectTransform by pointer drags, keeping it inside the drawing
 * area and above a bottom bar. Center drags come in through the public BeginDragCenter, DragCenter
 * and EndDragCenter calls. Corner drags arrive through events of the AnnotationSelectionCorner
 * children, subscribed in the constructor and released in Dispose. Both paths raise
 * OnExpensiveDragTick on each tick with the state before that tick, and OnPostDrag at the end with
 * the state captured when the drag began. Update must run every frame: during a corner drag it
 * ends and restarts the drag after a movement or time threshold, without adding an undo entry.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnnotationMovementHandler : IDisposable
{
    public CustomCursorIcons CustomCursors { get; set; }

    /// <summary>
    /// Position and size captured at drag start and handed to OnPostDrag at drag end.
    /// </summary>
    private Vector2 preDragPosition = Vector2.zero;
    private Vector2 preDragSizeDelta = Vector2.zero;

    public delegate void PostDragEvent(Vector2 preDragPosition, Vector2 preDragSizeDelta);
    /// <summary>
    /// Events start with an empty handler so Invoke never meets a null delegate.
    /// </summary>
    public event PostDragEvent OnPostDrag = (preDragPosition, preDragSizeDelta) => { };

    public delegate void DragTickEvent(Vector2 preTickPosition, Vector2 preTickSizeDelta);
    public event DragTickEvent OnExpensiveDragTick = (preTickPosition, preTickSizeDelta) => { };

    public bool LockAspectRatio { get; set; }

    public UndoRedoTool UndoRedo { get; set; }

    private RectTransform rectTransform;
    private List<AnnotationSelectionCorner> cornerHandles;

    ////center drag
    private Vector2 localDragPosition;
    /// <summary>
    /// Range the pointer itself may take during a center drag, in screen coordinates. It is
    /// computed once in BeginDragCenter.
    /// </summary>
    private Rect centerDragBounds;

    ////corner drag and stability code
    private CornerData currentCornerDrag;
    /// <summary>
    /// Net drag since the last start or restart, as fractions of screen width and height.
    /// </summary>
    private Vector2 currentDragRelative;
    private float dragDuration;
    private float minimumDurationRedrag = 0.15f;
    private float maximumDurationRedrag = 0.5f;

    private readonly float SAFETY_MARGIN;
    private readonly float BOTTOM_BAR;

    public AnnotationMovementHandler(RectTransform annotationRect, float bottomBarHeight)
    {
        rectTransform = annotationRect;
        BOTTOM_BAR = bottomBarHeight;
        SAFETY_MARGIN = 0f;

        cornerHandles = annotationRect.GetComponentsInChildren<AnnotationSelectionCorner>(true).ToList();
        foreach(AnnotationSelectionCorner cornerRef in cornerHandles)
        {
            cornerRef.OnBeginDragEvent += BeginDrag;
            cornerRef.OnDragEvent += Drag;
            cornerRef.OnEndDragEvent += EndDrag;

            Vector3 localPosition = cornerRef.GetComponent<RectTransform>().localPosition;
            // Each handle's corner is read from the signs of its local position. For example, a
            // handle at (-50, 30) becomes (-1, 1), the top-left corner.
            cornerRef.NormalisedCoordinate = new Vector2((localPosition.x < 0f) ? -1 : 1, (localPosition.y < 0f) ? -1 : 1);
        }
    }

    public void Update()
    {
        // With the defaults, a corner drag that has moved a net 0.06 of the screen after 0.2 s is
        // restarted. One that has barely moved is restarted once 0.5 s pass. Each restart
        // snapshots a fresh pre-drag state.
        if(currentCornerDrag != null)
        {
            //redrag over a threshold duration and movement, this solved cases
            //were the cursor locks on a position after brief inaccuracies

            if(currentDragRelative.magnitude > 0.05f && dragDuration > minimumDurationRedrag)
            {
                var pointerData = currentCornerDrag.PointerEventData;
                var handle = currentCornerDrag.Handle;

                EndDrag(pointerData, handle);
                // The restart passes true so no undo entry is registered. The EndDrag just before
                // it still raises OnPostDrag.
                BeginDrag(pointerData, handle, true);
            }
            else if (dragDuration > maximumDurationRedrag)
            {
                var pointerData = currentCornerDrag.PointerEventData;
                var handle = currentCornerDrag.Handle;

                EndDrag(pointerData, handle);
                BeginDrag(pointerData, handle, true);
            }

            // The duration is counted after the check, so the first frame after a start or restart
            // sees 0.
            dragDuration += Time.deltaTime;
        }
    }

    public void PostRedraw(Rect imageRect, ref Vector2? importedPosition)
    {
        // Top-left anchors make anchoredPosition an offset from the parent's top-left corner, with
        // y going negative downward.
        rectTransform.anchorMax = new Vector2(0f, 1f);
        rectTransform.anchorMin = new Vector2(0f, 1f);

        // Centers the annotation on imageRect. With imageRect (100, 200, 300, 100) and a
        // DrawingRect height of 800, it lands at (250, -550).
        rectTransform.anchoredPosition = new Vector2(imageRect.x + imageRect.width / 2f, imageRect.y - BaseDrawingTool.DrawingRect.height + imageRect.height / 2f);
        // SetNativeSize resizes the annotation to its texture's pixel size before any imported
        // position is applied.
        rectTransform.GetComponent<RawImage>().SetNativeSize();
        rectTransform.localScale = new Vector3(1f, 1f, 1f);

        if (importedPosition != null)
        {
            // The imported position is a screen fraction: (0.5, 0.5) on a 1920x1080 screen gives
            // (960, 540). Clearing it through the ref means it is applied only once.
            rectTransform.anchoredPosition = new Vector2(importedPosition.Value.x * Screen.width, importedPosition.Value.y * Screen.height);
            importedPosition = null;
        }
    }

    public void BeginDragCenter(PointerEventData pointerEventData)
    {
        Cursor.SetCursor(CustomCursors.MoveCursor, CustomCursors.moveOffset, CursorMode.Auto);
        preDragPosition = rectTransform.anchoredPosition;
        preDragSizeDelta = rectTransform.sizeDelta;

        // Pointer positions have a bottom-left origin. This converts them to the top-left anchored
        // space, so y 1000 on a 1080-high screen becomes -80. localDragPosition is then the grab
        // offset from the center.
        Vector2 newPosition = new Vector2(pointerEventData.position.x, -(Screen.height - pointerEventData.position.y));
        localDragPosition = newPosition - rectTransform.anchoredPosition;

        // The bounds keep the whole rect on screen and above BOTTOM_BAR. For a 200-wide rect
        // grabbed 20 right of center, the pointer x may run from 120 to Screen.width - 80.
        Vector2 minLimit = new Vector2(SAFETY_MARGIN * 2f + rectTransform.sizeDelta.x / 2f + localDragPosition.x, SAFETY_MARGIN * 2f + rectTransform.sizeDelta.y / 2f + localDragPosition.y + BOTTOM_BAR);
        Vector2 maxLimit = new Vector2(Screen.width - (SAFETY_MARGIN * 2f + rectTransform.sizeDelta.x / 2f - localDragPosition.x), Screen.height - (SAFETY_MARGIN * 2f + rectTransform.sizeDelta.y / 2f - localDragPosition.y));
        centerDragBounds = new Rect(minLimit, maxLimit - minLimit);
    }

    public void DragCenter(PointerEventData pointerEventData)
    {
        Vector2 preTickPosition = rectTransform.anchoredPosition;
        Vector2 preTickSizeDelta = rectTransform.sizeDelta;

        Vector2 screenPosition = ClampToBounds(pointerEventData.position, centerDragBounds);
        // This is the current screen position of the grab point: anchored position plus grab
        // offset, with Screen.height added back to y. Moving by the difference puts the grab point
        // under the clamped pointer.
        Vector2 newPosition = rectTransform.anchoredPosition + localDragPosition;
        newPosition.y = Screen.height + newPosition.y;

        Vector2 delta = screenPosition - newPosition;
        rectTransform.anchoredPosition += delta;

        OnExpensiveDragTick.Invoke(preTickPosition, preTickSizeDelta);
    }

    public void EndDragCenter(PointerEventData pointerEventData)
    {
        // Reports the state saved in BeginDragCenter, not the state from the last tick.
        OnPostDrag.Invoke(preDragPosition, preDragSizeDelta);
        Cursor.SetCursor(CustomCursors.SelectCursor, CustomCursors.selectOffset, CursorMode.Auto);
    }

    public void Dispose()
    {
        // Unsubscribes the same handlers the constructor added, so the corner objects no longer
        // reference this handler.
        foreach (AnnotationSelectionCorner cornerRef in cornerHandles)
        {
            cornerRef.OnBeginDragEvent -= BeginDrag;
            cornerRef.OnDragEvent -= Drag;
            cornerRef.OnEndDragEvent -= EndDrag;
        }
    }

    private Vector2 ClampToBounds(Vector2 point, Rect bounds)
    {
        Vector2 toReturn = new Vector2();

        toReturn.x = Mathf.Clamp(point.x, bounds.xMin, bounds.xMax);
        toReturn.y = Mathf.Clamp(point.y, bounds.yMin, bounds.yMax);
        return toReturn;
    }

    private void BeginDrag(PointerEventData pointerEventData, AnnotationSelectionCorner handle)
    {
        BeginDrag(pointerEventData, handle, false);
    }

    private void BeginDrag(PointerEventData pointerEventData, AnnotationSelectionCorner handle, bool isAutomaticRefresh)
    {
        // Only user-started drags snapshot undo. Restarts from Update pass true, so one gesture
        // yields one undo entry.
        if (!isAutomaticRefresh)
        {
            UndoRedo.RegisterCurrentState();
        }

        Cursor.SetCursor(CustomCursors.ScaleCursor, CustomCursors.scaleOffset, CursorMode.Auto);
        preDragPosition = rectTransform.anchoredPosition;
        preDragSizeDelta = rectTransform.sizeDelta;

        dragDuration = 0f;
        currentDragRelative = Vector2.zero;
        // A non-null currentCornerDrag is what makes Update track this drag.
        currentCornerDrag = new CornerData(pointerEventData, handle);
    }

    private void Drag(PointerEventData pointerEventData, AnnotationSelectionCorner handle)
    {
        Vector2 preTickPosition = rectTransform.anchoredPosition;
        Vector2 preTickSizeDelta = rectTransform.sizeDelta;

        // Shifting the center by half the delta while sizeDelta grows by the corner-signed delta
        // keeps the opposite corner fixed. For the top-right handle (1, 1) and delta (10, 6), the
        // center moves (5, 3) and the size grows (10, 6), so the bottom-left corner stays put.
        Vector2 delta = GetSafeDelta(pointerEventData, handle);

        ////drag of the center of each corner dot causes a force on the annotation to move in the direction of the corner being dragged
        ////this is a countermeasure

        rectTransform.anchoredPosition += delta / 2f;

        ////corrections for the sizedelta
        delta.x *= handle.NormalisedCoordinate.x;
        delta.y *= handle.NormalisedCoordinate.y;
        rectTransform.sizeDelta += delta;

        // Accumulates the size change, not the raw pointer delta, as a screen fraction for
        // Update's threshold.
        currentDragRelative += new Vector2(delta.x / Screen.width, delta.y / Screen.height);
        // Keeps the latest event and handle so Update can restart the drag with them.
        currentCornerDrag.PointerEventData = pointerEventData;
        currentCornerDrag.Handle = handle;

        OnExpensiveDragTick.Invoke(preTickPosition, preTickSizeDelta);
    }

    private void EndDrag(PointerEventData pointerEventData, AnnotationSelectionCorner handle)
    {
        OnPostDrag.Invoke(preDragPosition, preDragSizeDelta);
        // Clearing this stops Update from restarting the drag.
        currentCornerDrag = null;

        Cursor.SetCursor(CustomCursors.SelectCursor, CustomCursors.selectOffset, CursorMode.Auto);
    }

    private Vector2 GetSafeDelta(PointerEventData pointerEventData, AnnotationSelectionCorner handle)
    {
        bool xClamped = false;
        bool yClamped = false;
        // Each axis is limited so the dragged handle stays inside the drawing area. X stays within
        // [SAFETY_MARGIN, DrawingRect.width]. Y, measured downward from the top, stays within
        // [SAFETY_MARGIN, DrawingRect.height - BOTTOM_BAR + SAFETY_MARGIN].
        Vector2 delta = new Vector2(
            GetSafeDeltaFloat(pointerEventData.delta.x, rectTransform.anchoredPosition.x + handle.RectTransform.localPosition.x, SAFETY_MARGIN, BaseDrawingTool.DrawingRect.width, out xClamped),
            GetSafeDeltaFloat(pointerEventData.delta.y, -(rectTransform.anchoredPosition.y + handle.RectTransform.localPosition.y), SAFETY_MARGIN, BaseDrawingTool.DrawingRect.height - BOTTOM_BAR + SAFETY_MARGIN, out yClamped, true)
            );

        ////correcting of delta because of aspect ratio constraints
        if (LockAspectRatio)
        {
            // When y hit a limit, x is derived from y; otherwise y is derived from x. This keeps
            // the current width-to-height ratio, and the product of the corner signs sets the
            // direction. For a 200x100 rect, dragging the top-left handle (-1, 1) by x -10 gives y
            // 5, so the size grows by (10, 5).
            if (yClamped)
            {
                delta.x = delta.y * (rectTransform.sizeDelta.x / rectTransform.sizeDelta.y) * handle.NormalisedCoordinate.x * handle.NormalisedCoordinate.y;
            }
            else
            {
                delta.y = delta.x * (rectTransform.sizeDelta.y / rectTransform.sizeDelta.x) * handle.NormalisedCoordinate.y * handle.NormalisedCoordinate.x;
            }
        }

        ////safemargin checks using delta
        float finalDeltaX = delta.x * handle.NormalisedCoordinate.x;
        // Stops the size going below SAFETY_MARGIN by replacing the delta with the remaining room,
        // keeping its sign. At width 8 with the top-right handle, an x delta of -12 becomes -8,
        // leaving width 0.
        if (rectTransform.sizeDelta.x + finalDeltaX < SAFETY_MARGIN)
        {
            delta.x = Mathf.Abs(rectTransform.sizeDelta.x - SAFETY_MARGIN) * Mathf.Sign(delta.x);
        }

        float finalDeltaY = delta.y * handle.NormalisedCoordinate.y;
        if (rectTransform.sizeDelta.y + finalDeltaY < SAFETY_MARGIN)
        {
            delta.y = Mathf.Abs(rectTransform.sizeDelta.y - SAFETY_MARGIN) * Mathf.Sign(delta.y);
        }

        return delta;
    }

    private float GetSafeDeltaFloat(float delta, float mouseValue, float min, float max, out bool Clamped, bool applyInversion = false)
    {
        // With applyInversion, the delta's sign is flipped to test on the downward axis and
        // flipped back on return. At 790 with delta -20 and max 800, the result is -10 and Clamped
        // is true.
        if (mouseValue + delta * (applyInversion ? -1 : 1) < min)
        {
            Clamped = true;
            return (min - mouseValue) * (applyInversion ? -1f : 1f);
        }
        else if (mouseValue + delta * (applyInversion ? -1 : 1) > max)
        {
            Clamped = true;
            return (max - mouseValue) * (applyInversion ? -1f : 1f);
        }

        Clamped = false;
        return delta;
    }

    /// <summary>
    /// Holds the latest pointer event and handle of the active corner drag, which Update replays to
    /// restart it.
    /// </summary>
    private class CornerData
    {
        public PointerEventData PointerEventData { get; set; }
        public AnnotationSelectionCorner Handle { get; set; }

        public CornerData(PointerEventData pointerEventData, AnnotationSelectionCorner handle)
        {
            PointerEventData = pointerEventData;
            Handle = handle;
        }
    }
}
