/*
 * Serialises annotations to one JSON text file and rebuilds them from it. Each entry stores the
 * runtime type name and the annotation's own GetData JSON. On import, the type name picks which
 * annotation CreateAnnotation builds on the collection manager, SetData restores it and the
 * matching drawing tool registers it. Write and read failures are logged rather than thrown, and a
 * failed import returns null.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class AnnotationStorage
{
    private readonly AnnotationCollectionManager collectionManager;

    public AnnotationStorage(AnnotationCollectionManager collectionManager)
    {
        this.collectionManager = collectionManager;
    }

    public void StoreAnnotations(string fullpath, BaseAnnotation[] collection)
    {
        try
        {
            TORLAVAN.Model.FileSystemProxy.instance.WriteAllText(fullpath, ConstructFile(collection));
        }
        catch (Exception ex)
        {
            Debug.LogError("Something went wrong with saving multiple annotations: " + ex);
        }
    }

    public List<BaseAnnotation> ImportAnnotations(string fullpath, TeacherBrushTool teacherBrushTool, TeacherMaskTool teacherMaskTool, bool includeUndoRedoID)
    {
        try
        {
            string rawData = TORLAVAN.Model.FileSystemProxy.instance.ReadAllText(fullpath, TORLAVAN.Model.FileSystemProxy.ErrorResponse.Ignore);
            return ConstructAnnotations(rawData, teacherBrushTool, teacherMaskTool, includeUndoRedoID);
        }
        catch (Exception ex)
        {
            Debug.LogError("Something went wrong with importing multiple annotations: " + ex);
            return null;
        }
    }

    private static string ConstructFile(BaseAnnotation[] collection)
    {
        string toReturn = "{ \"collection\" : [";
        for (int i = 0; i < collection.Length; i++)
        {
            var anno = collection[i];
            // The type is written as its full name via ToString so Type.GetType can resolve it on
            // import.
            string annoToAdd = "{ \"type\" : \"" + anno.GetType() + "\" ,\"data\" : " + anno.GetData() + " }";

            if (i < collection.Length - 1)
            {
                annoToAdd += ",";
            }

            toReturn += annoToAdd;
        }

        toReturn += "] }";

        // Parsing the assembled text both checks that it is valid JSON and compacts it. An empty
        // collection is stored as empty text, which import turns into an empty list.
        if (collection.Length > 0)
        {
            return JObject.Parse(toReturn).ToString(Formatting.None);
        }

        return "";
    }

    private List<BaseAnnotation> ConstructAnnotations(string rawData, TeacherBrushTool teacherBrushTool, TeacherMaskTool teacherMaskTool, bool includeUndoRedoID)
    {
        // Both tools are cleared before any entry is registered, even when the file is empty.
        teacherBrushTool.Clear();
        teacherMaskTool.Clear();
        List<BaseAnnotation> resultAnnotations = new List<BaseAnnotation>();

        if (!string.IsNullOrEmpty(rawData))
        {
            var jTokens = JObject.Parse(rawData).SelectTokens("$.collection[*]");

            foreach (var token in jTokens)
            {
                Type t = Type.GetType(token.SelectToken("type").ToString());
                var annotation = collectionManager.CreateAnnotation(t);
                annotation.SetData(token.SelectToken("data"), includeUndoRedoID);

                // Entries that are not brush annotations are registered with the mask tool.
                BaseDrawingTool tool = (t == typeof(TeacherBrushAnnotation)) ? teacherBrushTool as BaseDrawingTool : teacherMaskTool as BaseDrawingTool;
                tool.RegisterImported(annotation);

                resultAnnotations.Add(annotation);
            }
        }

        return resultAnnotations;
    }
}
