/*
 * Answers whether a scene name is in the build settings, using a set of scene file names that is
 * built on first query and reused after that.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BuildScenesLookup
{
    private static HashSet<string> sceneNames;
    private static HashSet<string> SceneNames
    {
        get
        {
            if (sceneNames == null)
            {
                sceneNames = new HashSet<string>();
                for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
                {
                    // A path such as Assets/Scenes/Menu.unity is stored as Menu, so lookups use
                    // bare, case-sensitive names.
                    string name = Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
                    sceneNames.Add(name);
                }
            }

            return sceneNames;
        }
    }

    public static bool SceneIsInBuild(string sceneName)
    {
        return SceneNames.Contains(sceneName);
    }
}
