/*
 * Debug screen for checking course manifest JSON files. An IMGUI button opens a file picker, and
 * each chosen path is cleaned and validated in turn. Every step appends a ValidationResult to a
 * list that OnGUI draws each frame as coloured rich-text lines with optional detail lines, until
 * Clear empties it. Validation stops at the first failure to read or parse a file; otherwise it
 * adds the parser's own findings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UView;

public class Validator : MonoBehaviour
{
    private List<ValidationResult> validationResults = new List<ValidationResult>();

    private Vector2 scrollPosition;
    protected void OnGUI()
    {
        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
        GUILayout.Space(20);
        if (GUILayout.Button("<size=30>Validate Manifest</size>"))
        {
            // Multiselect is on, and the chosen paths arrive asynchronously through FileSelected.
            SFB.StandaloneFileBrowser.OpenFilePanelAsync("Open File(s)", "", "", true, FileSelected);
        }
        if (GUILayout.Button("<size=30>Clear</size>"))
        {
            validationResults.Clear();
        }
        GUILayout.EndHorizontal();


        // Any exception while drawing the list is caught and only logged as a warning, so one bad
        // frame does not stop the GUI.
        try
        {
            scrollPosition = GUILayout.BeginScrollView(scrollPosition);
            for (int i = 0; i < validationResults.Count; i++)
            {
                // The type picks the text colour: Error is red, Success green, Warning yellow, and
                // Message and unlisted types white.
                string colorTag = "<color=white>";
                switch (validationResults[i].Type)
                {
                    case ValidationType.Error:
                        colorTag = "<color=red>";
                        break;
                    case ValidationType.Success:
                        colorTag = "<color=green>";
                        break;
                    case ValidationType.Message:
                        colorTag = "<color=white>";
                        break;
                    case ValidationType.Warning:
                        colorTag = "<color=yellow>";
                        break;
                }

                GUILayout.BeginHorizontal();
                GUILayout.Space(20);
                GUILayout.Label("<size=25>" + colorTag + validationResults[i].Message + "</color></size>");
                GUILayout.EndHorizontal();

                if (!string.IsNullOrEmpty(validationResults[i].AdditionalInfo))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20);
                    GUILayout.Label("<size=23>"+validationResults[i].AdditionalInfo+"</size>");
                    GUILayout.EndHorizontal();
                    
                }
            }

            GUILayout.EndScrollView();
        }
        catch
        {
            Debug.LogWarning("Weird Unity bug happening, Ignoring!");
        }
    }

    private void FileSelected(string[] paths)
    {
        for (int i = 0; i < paths.Length; i++)
        {
            string path =paths[i];
            path = path.Replace("file://", "");
            path = UnityWebRequest.UnEscapeURL(path);

            if (!string.IsNullOrEmpty(path))
            {
                Validate(path);
            }

        }
    }

    private void Validate(string path)
    {
        string fileContent = null;
        Newtonsoft.Json.Linq.JObject manifest = null;
        // The leading newline adds a blank line before each file's entries.
        validationResults.Add(new ValidationResult("\nOpening file: " + path, "", ValidationType.Success));
        try
        {
            fileContent = System.IO.File.ReadAllText(path);
        }
        catch(Exception e)
        {
            // Any read failure, not just a missing file, is reported under this message with the
            // exception text.
            validationResults.Add(new ValidationResult("File not found:",  e));
            return;
        }

        try
        {
            manifest = Newtonsoft.Json.Linq.JObject.Parse(fileContent);
        }
        catch (Exception e)
        {
            validationResults.Add(new ValidationResult("File is not valid json!",e));
            return;
        }

        try
        {
            List<ValidationResult> results = new List<ValidationResult>();
            ManifestParser.ParseCourse(manifest, results);
            // ParseCourse reports by appending to the list it is given; when it appends nothing, a
            // single success line is shown instead.
            if (results.Count == 0)
            {
                validationResults.Add(new ValidationResult("File validated without issues!", "", ValidationType.Success));
            }
            validationResults.AddRange(results);

        }
        catch (Exception e)
        {
            // Exceptions thrown inside the parser are recorded as an error entry instead of
            // propagating out of the file loop.
            validationResults.Add(new ValidationResult(
                "Unexpected exception while parsing! Please check with Robin.", e));
        }
    }
}
