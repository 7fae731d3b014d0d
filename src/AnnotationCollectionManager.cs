/*
 * Owns the list of annotation components on the drawing layer. It creates them as children of one
 * parent transform, wires their events back into itself, tracks a single selection and destroys
 * them on removal or clear. Saving and loading go through an AnnotationStorage that calls back
 * into CreateAnnotation(Type) for each stored entry, so imported annotations land in the same
 * list. Undo snapshots are taken through UndoRedo before destructive changes when asked, and
 * WarpToState rebuilds the whole list from a snapshot file. A texture-memory budget chosen from
 * device RAM evicts the earliest annotations when a new texture would exceed it. UndoRedo and
 * CustomCursors are set after construction and must be assigned before the calls that use them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TORLAVAN.Model;
using UnityEngine.UI;

public class AnnotationCollectionManager
{
    public BaseAnnotation SelectedAnnotation { get; private set; }
    /// <summary>
    /// Raised by Select only when the selection changes, carrying the new selection, which may be
    /// null.
    /// </summary>
    public event System.Action<BaseAnnotation> SelectedNewAnnotationEvent;

    private List<BaseAnnotation> annotationCollection;
    private AnnotationStorage annotationStorage;
    private Transform annotationParent;
    private BrushSizeSlider sizeSlider;
    private TeacherToolset getTeacherTool;
    public CustomCursorIcons CustomCursors { get; set; }

    public UndoRedoTool UndoRedo { get; set; }

    public int Count
    {
        get
        {
            if(annotationCollection == null)
            {
                return 0;
            }

            return annotationCollection.Count;
        }
    }

    /// <summary>
    /// Budget compared against the summed TextureMemorySize of all annotations plus an incoming
    /// texture size. It is set once, from device memory, in the constructor.
    /// </summary>
    private long maxUsedMemory;

    public AnnotationCollectionManager(Transform annotationParent, BrushSizeSlider sizeSlider, TeacherToolset getTeacherTool)
    {
        this.annotationParent = annotationParent;
        this.sizeSlider = sizeSlider;
        this.getTeacherTool = getTeacherTool;

        // SystemInfo.systemMemorySize is in megabytes. Below 600 gives 15000000, 600 to 1199 gives
        // 40000000, and anything higher gives 80000000. For example, a device reporting 1024 gets
        // 40000000.
        if(SystemInfo.systemMemorySize < 600)
        {
            maxUsedMemory = 15000000;
        }
        else if (SystemInfo.systemMemorySize < 1200)
        {
            maxUsedMemory = 40000000;
        }
        else
        {
            maxUsedMemory = 80000000;
        }

        annotationCollection = new List<BaseAnnotation>();
        // The storage keeps a reference to this manager so that imports can call back into
        // CreateAnnotation.
        annotationStorage = new AnnotationStorage(this);
    }

    public void ClearCollection(bool createUndoRedo, bool silentLeakCheck = false)
    {
        // The snapshot is taken before anything is destroyed, so undo can restore the full set.
        if (createUndoRedo)
        {
            UndoRedo.RegisterCurrentState();
        }

        // Each pass takes the last entry. That entry is in the list, so List.Remove inside
        // RemoveAnnotation always drops one element and the loop ends even with nulls or
        // duplicates.
        while (annotationCollection.Count > 0)
        {
            int index = annotationCollection.Count - 1;
            // Unity's overloaded == makes a destroyed component compare equal to null. This flags
            // entries whose objects were destroyed without going through RemoveAnnotation.
            if (!silentLeakCheck && annotationCollection[index] == null)
            {
                Debug.LogError("Memory leak in annotation collection");
            }
            RemoveAnnotation(annotationCollection[index], false);
        }
    }

    public void ReparentCollection(Transform newParent, bool enabled)
    {
        // Only clears the selection. Select(null) raises SelectedNewAnnotationEvent if something
        // was selected.
        Select(null);
    }

    public T GetAnnotation<T>() where T : BaseAnnotation
    {
        // Returns the first annotation of type T in insertion order, or null when there is none.
        for (int i = 0; i < annotationCollection.Count; i++)
        {
            if(annotationCollection[i] is T)
            {
                return annotationCollection[i] as T;
            }
        }

        return null;
    }

    public T CreateAnnotation<T>() where T : BaseAnnotation
    {
        // The RectTransform is added at creation so the object lives in UI layout space under
        // annotationParent.
        GameObject g = new GameObject("Annotation", typeof(RectTransform));
        g.transform.SetParent(annotationParent);

        T annotation = g.AddComponent<T>();
        // The annotation joins the list before the memory-check listener is wired. The check
        // therefore counts it as a member and never evicts it.
        annotationCollection.Add(annotation);

        annotation.IsClicked.AddListener(Select);
        annotation.UpdateSettingsPanel.AddListener(UpdateSettingsPanel);
        annotation.RequireDeletion.AddListener(RemoveAnnotation);
        annotation.CustomCursors = CustomCursors;
        // Tells the new annotation which teacher tool is active now, matching what
        // PostToolActivation later sends to existing annotations.
        annotation.PostNewToolActivation(getTeacherTool.CurrentlyActiveTeacherTool);

        annotation.PreGenerateTextureMemoryCheck.AddListener(CheckAnnotationsConsumedMemory);

        return annotation;
    }

    public BaseAnnotation CreateAnnotation(System.Type t)
    {
        // Only the brush and mask types are mapped. Any other type returns null, including a null
        // type from a failed Type.GetType.
        if (t == typeof(TeacherBrushAnnotation))
        {
            return CreateAnnotation<TeacherBrushAnnotation>();
        }
        else if (t == typeof(TeacherMaskAnnotation))
        {
            return CreateAnnotation<TeacherMaskAnnotation>();
        }

        return null;
    }

    public void RemoveAnnotation(BaseAnnotation annotation, bool registerUndo)
    {
        if (registerUndo)
        {
            // The snapshot is taken while the annotation still exists, so undo brings it back.
            UndoRedo.RegisterCurrentState();
        }

        // Runs even for a null or destroyed reference, so such entries still leave the list.
        annotationCollection.Remove(annotation);

        if (annotation != null)
        {
            // Listeners are dropped before Destroy so the component keeps no references back into
            // this manager.
            annotation.IsClicked.RemoveAllListeners();
            annotation.RequireRedraw.RemoveAllListeners();
            annotation.UpdateSettingsPanel.RemoveAllListeners();
            annotation.RequireDeletion.RemoveAllListeners();
            annotation.PreGenerateTextureMemoryCheck.RemoveAllListeners();

            if (annotation.gameObject != null)
            {
                GameObject.Destroy(annotation.gameObject);
            }
        }
        annotation = null;
    }

    public void Select(BaseAnnotation annotation)
    {
        var preSelectedAnnotation = SelectedAnnotation;

        //if we had an annotation selected, we now unselect it
        if (SelectedAnnotation != null)
        {
            SelectedAnnotation.IsSelected = false;
        }

        SelectedAnnotation = annotation;

        //if we still have an annotation selected, that means we switched.
        //that means we need to go to the specific annotation
        if (SelectedAnnotation != null)
        {
            SelectedAnnotation.IsSelected = true;
            // Moves the annotation to the end of its parent's children, which UI draws on top of
            // its siblings.
            SelectedAnnotation.transform.SetAsLastSibling();
        }

        // Re-selecting the current annotation fires no event, and neither does Select(null) with
        // nothing selected.
        if(preSelectedAnnotation != annotation)
        {
            SelectedNewAnnotationEvent.Invoke(SelectedAnnotation);
        }
    }

    public void UpdateSettingsPanel(BaseAnnotation annotation)
    {
        // Only brush annotations push a value, their Width, into the size slider. Other types
        // leave the slider unchanged.
        if (annotation is TeacherBrushAnnotation)
        {
            TeacherBrushAnnotation brushAnnotation = annotation as TeacherBrushAnnotation;

            sizeSlider.value = brushAnnotation.Width;
        }
    }

    public void StoreAllAnnotations(string fullpath)
    {
        annotationStorage.StoreAnnotations(fullpath, annotationCollection.ToArray());
    }

    public void ImportAllAnnotations(string fullpath, TeacherBrushTool teacherBrushTool, TeacherMaskTool teacherMaskTool)
    {
        // The current set is destroyed without an undo snapshot before the file is read. Imported
        // annotations are then added through CreateAnnotation.
        ClearCollection(false, false);

        annotationStorage.ImportAnnotations(fullpath, teacherBrushTool, teacherMaskTool, true);
    }

    public void WarpToState(UndoRedoTool.State state, TeacherBrushTool teacherBrushTool, TeacherMaskTool teacherMaskTool, bool hardReset)
    {
        // Annotations are destroyed and rebuilt, so the selection is carried across by
        // AnnotationUndoRedoID. A value of -1 means nothing was selected.
        int selectedId = -1;

        if(SelectedAnnotation != null)
        {
            selectedId = SelectedAnnotation.AnnotationUndoRedoID;
        }

        ClearCollection(false, false);

        // includeUndoRedoID is true so the rebuilt annotations get back the IDs that the lookup
        // below matches on.
        annotationStorage.ImportAnnotations(state.FullPath, teacherBrushTool, teacherMaskTool, true);

        if (selectedId >= 0)
        {
            var newSelectedItem = annotationCollection.FirstOrDefault(x => x.AnnotationUndoRedoID == selectedId);
            if (newSelectedItem != null)
            {
                Select(newSelectedItem);
            }
        }
    }

    public void PostToolActivation(ITeacherTool newTool)
    {
        // Switching to the brush tool drops the selection before every annotation is notified of
        // the new tool.
        if(newTool is TeacherBrushTool)
        {
            Select(null);
        }

        foreach (BaseAnnotation annotation in annotationCollection)
        {
            annotation.PostNewToolActivation(newTool);
        }
    }

    /// <summary>
    /// Evicts the oldest annotation other than anno and rechecks until the total plus the incoming
    /// size fits or only anno is left. With a budget of 40000000, existing 30000000 plus a new
    /// 15000000 gives 45000000, so the first annotation is dropped.
    /// </summary>
    private void CheckAnnotationsConsumedMemory(BaseAnnotation anno, long sizeNewAnnotation)
    {
        var sizes = sizeNewAnnotation;

        foreach(var annotation in annotationCollection)
        {
            sizes += annotation.TextureMemorySize;
        }

        if (sizes > maxUsedMemory)
        {
            var oldest = annotationCollection.FirstOrDefault(x => x != anno);
            if (oldest == null)
            {
                return;
            }
            RemoveAnnotation(oldest, false);
            CheckAnnotationsConsumedMemory(anno, sizeNewAnnotation);
        }
    }
}
