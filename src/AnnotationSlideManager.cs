/*
 * Keeps each slide's annotations in its own file under a SlideAnnotations folder in the temp
 * folder, named by an ID built from the current activity and any open book overlay. Switching
 * slides saves the current set, clears it and the undo history, then imports the new slide's file.
 * After LoadFirstSlide, the first load is deferred until LateUpdate. The static flag makes only
 * the first instance in the process wipe the folder on construction.
 */
using UnityEngine;
using System;
using System.IO;
using TORLAVAN.Classroom.Model;
using UView;
using TORLAVAN.View;

public class AnnotationSlideManager : IDisposable
{
    private static bool initialisedStructure = false;

    private AnnotationCollectionManager annotationCollectionManager;
    private UndoRedoTool undoRedoTool;
    private string slideManagerFolder;
    private TeacherBrushTool teacherBrushTool;
    private TeacherMaskTool teacherMaskTool;
    private string slideID;
    private bool loadInitial;

    public AnnotationSlideManager(AnnotationCollectionManager annotationCollectionManager, UndoRedoTool undoRedoTool, string tempFolder, TeacherBrushTool teacherBrushTool, TeacherMaskTool teacherMaskTool)
    {
        this.annotationCollectionManager = annotationCollectionManager;
        this.undoRedoTool = undoRedoTool;
        this.teacherBrushTool = teacherBrushTool;
        this.teacherMaskTool = teacherMaskTool;

        // tempFolder is joined without adding a separator, so it has to end with one.
        slideManagerFolder = tempFolder + "SlideAnnotations" + Path.DirectorySeparatorChar;

        if (!initialisedStructure)
        {
            Reset();
            initialisedStructure = true;
        }

        slideID = GetSlideId();
    }

    public void LoadFirstSlide()
    {
        loadInitial = true;
    }

    public void SaveCurrent()
    {
        string fullpath = slideManagerFolder + slideID;

        TORLAVAN.Model.FileSystemProxy.instance.Delete(fullpath);
        annotationCollectionManager.StoreAllAnnotations(fullpath);
    }

    public void Dispose()
    {
        // Deletes the whole folder, removing every slide's saved annotations.
        TORLAVAN.Model.FileSystemProxy.instance.Delete(slideManagerFolder);
    }

    public void Reset()
    {
        Dispose();
    }

    public void LoadNewSlide(bool skipSaveCurrent = false)
    {
        if (!skipSaveCurrent)
        {
            SaveCurrent();
        }

        // Cleared without undo snapshots, since the undo history is reset right after.
        annotationCollectionManager.ClearCollection(false, false);

        undoRedoTool.Reset();

        slideID = GetSlideId();
        string fullpath = slideManagerFolder + slideID;

        annotationCollectionManager.ImportAllAnnotations(fullpath, teacherBrushTool, teacherMaskTool);
    }

    public void LateUpdate()
    {
        if (loadInitial)
        {
            loadInitial = false;
            LoadNewSlide(true);
        }
    }

    private string GetSlideId()
    {
        string toReturn = "";

        AbstractView overlay = ViewControllerProxy.instance.GetViewController().GetOpenedOverlay<OverlayBookSpreadView>();

        if (overlay)
        {
            toReturn = ((OverlayBookSpreadView)overlay).PrintPageRef.Book.SourceType;
        }

        // The ID joins set ID, activity index and overlay source type. For example, set ID A7,
        // index 3 and no overlay give A73.
        return ClassLessonProxy.instance.currentActivity.ActivitySetID + ClassLessonProxy.instance.currentActivityIndex + toReturn;
    }
}
