using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TORLAVAN.Model;
using TMPro;
using DG.Tweening;

/// <summary>
/// Linear history of annotation snapshots stored under a temp folder. currentIndex counts the
/// states behind the cursor: 0 means nothing to undo, and Count means the newest.
/// </summary>
public class UndoRedoTool : IDisposable
{
    #region States
    public class State
    {
        public int Identifier { get; protected set; }
        public string FullPath {   get; protected set; }

        public virtual void Initialise(string undoRedoFolder)
        {
            Identifier = ClaimVersionNumber(undoRedoFolder);
            // No extension, so ClaimVersionNumber can parse the name straight back as an integer.
            FullPath = undoRedoFolder + Identifier.ToString();
        }

        int ClaimVersionNumber(string undoRedoFolder)
        {
            // The result is one above the highest all-numeric file name in the folder, and 1 for
            // an empty folder. Other names fail int.Parse and are skipped by the empty catch.
            int highestFoundVersion = 0;

            FileSystemProxy.instance.EnsureFolder(undoRedoFolder);
            string[] files = Directory.GetFiles(undoRedoFolder);

            foreach (string file in files)
            {
                FileInfo loadedFile = new FileInfo(file);
                try
                {
                    int version = int.Parse(loadedFile.Name);
                    if (version > highestFoundVersion)
                    {
                        highestFoundVersion = version;
                    }
                }
                catch { }
            }

            //add 1 to findHighestUndoRedoState (version was found, we need the next version for a new state, starting to save data after v0)
            highestFoundVersion = highestFoundVersion + 1;
            return highestFoundVersion;
        }

    }
    #endregion

    private int currentIndex = 0;
    private string undoRedoFolder;
    private TeacherMaskTool maskTool;
    private TeacherBrushTool brushTool;
    private List<State> actionHistory;
    private AnnotationCollectionManager collectionManager;
    private Button undoButton;
    private Button redoButton;
    private State tempState;

    public UndoRedoTool(AnnotationCollectionManager collectionManager, string tempDataFolder, Button undoButton, Button redoButton)
    {
        this.collectionManager = collectionManager;
        this.undoButton = undoButton;
        this.redoButton = redoButton;

        collectionManager.UndoRedo = this;

        this.actionHistory = new List<State>();

        undoRedoFolder = tempDataFolder + "UndoRedo" + Path.DirectorySeparatorChar;
        FileSystemProxy.instance.EnsureFolder(undoRedoFolder);
        // Reset deletes whatever sits in the folder and recreates it, so numbering starts again
        // from 1.
        Reset();
    }


    public void InjectTools(TeacherBrushTool brushTool, TeacherMaskTool maskTool)
    {
        this.brushTool = brushTool;
        this.maskTool = maskTool;
    }

    public void Dispose()
    {
        actionHistory.Clear();

        UpdateButtonsInteractivity();

        // Guarded because the proxy may already be gone during teardown. The folder is then left
        // in place.
        if(FileSystemProxy.instance != null)
        {
            FileSystemProxy.instance.Delete(undoRedoFolder);
        }
    }

    public void Reset()
    {
		Dispose();
        Directory.CreateDirectory(undoRedoFolder);
        currentIndex = 0;
    }

    /// <summary>
    /// After each action has been executed, store the state in the history
    /// </summary>
    public void RegisterCurrentState()
    {
        // A new action discards the live-scene snapshot Undo took for redoing back to the top.
        tempState = null;

        //remove any redo's upto this point
        while (currentIndex < actionHistory.Count)
        {
            // Only list entries are dropped. Their files stay on disk until Dispose deletes the
            // folder.
            actionHistory.RemoveAt(currentIndex);
        }

        //Create the new state (store it to registry and save to disk)
        actionHistory.Add(CreateState());

        //Item added at end of list, focus to that one (while count = last, index = last+1)
        currentIndex = actionHistory.Count;
        UpdateButtonsInteractivity();
    }

    public void Undo()
    {
        if (currentIndex > 0)
        {
            //If the current action was pushed, store it so we can do a redo
            if (currentIndex == actionHistory.Count)
            {
                // Leaving the top position snapshots the live scene into tempState. It is not part
                // of actionHistory, and Redo needs it to come back.
                tempState = CreateState();
            }
            //If we are not at the first, we can decrement
            currentIndex--;
            WarpTo(actionHistory[currentIndex]);
        }
        UpdateButtonsInteractivity();
    }

    public void Redo()
    {
        if (currentIndex < actionHistory.Count)
        {
            currentIndex++;
            //If we are not at the last, we can increment

            WarpTo(currentIndex == actionHistory.Count ? tempState : actionHistory[currentIndex]);
        }
        UpdateButtonsInteractivity();
    }

    #region Helpers
    /// <summary>
    /// Take control of all the annotations in the scene and store them at given location
    /// </summary>
    private void Store(State state)
    {
        collectionManager.StoreAllAnnotations(state.FullPath);
    }

    /// <summary>
    /// Clear all annotations in the scene and restore the ones from disk
    /// </summary>
    private void WarpTo(State state)
    {
        collectionManager.WarpToState(state, brushTool, maskTool, false);
    }

    /// <summary>
    /// Generic function to create a new state
    /// </summary>
    private State CreateState()
    {
        State newState = new State();
        newState.Initialise(undoRedoFolder);
        Store(newState);
        return newState;
    }
    #endregion

    //Update button feedbacks
    private void UpdateButtonsInteractivity()
    {
        undoButton.interactable = currentIndex > 0;
        redoButton.interactable = currentIndex < actionHistory.Count;
    }
}
