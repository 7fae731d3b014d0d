/*
 * Replaces a placeholder character with a UMA-built one once UMA is ready, and carries the
 * placeholder's animator controllers over. LoadRoutine records each Animator by object name and
 * hierarchy path and picks a recipe from the character type and current student. It then builds
 * the character, moves its body under this object and waits for its shape to settle. Finally it
 * gives each saved controller to the transform whose name and path match. After loading, OnEnable
 * restarts the body's current animation state.
 */
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.UMA;
using UnityEngine;
using TORLAVAN.Model;
using System.Linq;
using UMA;
using UnityEngine.SceneManagement;

public class LoadCharacter : MonoBehaviour
{
    [SerializeField] private CharacterType characterType = CharacterType.Player;
    private class AnimData
    {
        public string objectName;
        public string objectPath;

        public AnimData(string name, string path)
        {
            objectName = name;
            objectPath = path;
        }
    }

    private enum CharacterType
    {
        GuideJet,
        GuidMaisy,
        Player
    }

    private Transform body;
    private bool doneLoading;

    public void Awake()
    {
        CoroutineProxy.instance.StartRoutine(LoadRoutine());
    }

    IEnumerator LoadRoutine()
    {
        UMAProxy.instance.Load();

        while (!UMAProxy.instance.IsLoaded) yield return null;

        var animators = GetComponentsInChildren<Animator>();
        var anims = new Dictionary<AnimData, RuntimeAnimatorController>();
        
        foreach (var anim in animators)
        {
            anims.Add(new AnimData(anim.gameObject.name, GetPath(anim.transform)), anim.runtimeAnimatorController);
        }
     
        var smr = GetComponentInChildren<SkinnedMeshRenderer>();
        smr.enabled = false;
        smr.enabled = true;
        
        var umaLoader = GetComponent<UMACharacterController>();
        //Hack to allow Guides to change

         string recipe = "";
         var studentExists = (StudentProxy.instance.CurrentStudent != null);
         // Players use the student's own avatar (recipe null) when a student exists, and a test
         // recipe otherwise; a teacher acting as a student gets the boy recipe. Guides use the
         // student's chosen guide when a student exists, else a fixed recipe for each type.
         if(characterType == CharacterType.Player)
         {
             recipe = studentExists ? null : "RecipeAnimationTest";
             
             //Teacher as Student Player Avatar
             if (UserProxy.instance.IsTeacherAsStudent)
             {
                 recipe = "UMA/Recipes/RecipeBoy";
             }
         }
         else if (studentExists)
         {
             recipe = UMADefsGuides.GetRecipeNameForGuide(StudentProxy.instance.CurrentStudent.guide,
                 ItemProxy.instance.CurrentGuideType);
         }
         else if(characterType == CharacterType.GuideJet)
         {
             recipe = "UMA/Recipes/RecipeJetHelloFriends";
         }
         else if (characterType == CharacterType.GuidMaisy)
         {
             recipe = "UMA/Recipes/RecipeMaiseHelloFriends";
         }


        
         if(recipe == null)
         {
             // The second argument is true for both guide types and false for the player.
             yield return umaLoader.LoadCharacter(StudentProxy.instance.AvatarRecipe, characterType != CharacterType.Player);
         }
         else
         {
             yield return umaLoader.LoadCharacter(Resources.Load<UMACharacterRecipe>(recipe), characterType != CharacterType.Player);
         }
        
         Destroy(transform.Find("ClayDudeCombined").gameObject);
        var model = transform.Find("UMACharacterStandard(Clone)");

        body = model.GetChild(0);
        // The body is lifted out of the clone keeping its world position, and the now empty clone
        // is then destroyed.
        model.GetChild(0).SetParent(transform, true);
        Destroy(model.gameObject);

        while (body.childCount == 0) yield return null;

        var data = GetComponent<UMAData>();

        while (data.isShapeDirty) yield return null;

        //pull out known animators that were on the original character
        foreach (var transform in body.GetComponentsInChildren<Transform>())
        {
            // The path must match as well as the name, so only transforms that end up at the same
            // place in the hierarchy get a controller back.
            var current = anims.Keys.FirstOrDefault(x => x.objectName == transform.gameObject.name && x.objectPath == GetPath(transform));

            if (current != null)
            {
                var anim = transform.GetComponent<Animator>();
                if (anim == null) anim = transform.gameObject.AddComponent<Animator>();

                anim.runtimeAnimatorController = anims[current];
            }
        }

        doneLoading = true;
    }

    public void OnEnable()
    {
        if (doneLoading)
        {
            var anim = body.GetComponent<Animator>();

            // Replays the current layer-0 state from its start and evaluates it at once, so the
            // pose is applied without waiting a frame.
            anim.Play(anim.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, 0.0f);
            anim.Update(0.0f);
        }
    }

    /// <summary>
    /// Builds the path from the root down. For example, a child "Arm" of root "Body" gives
    /// "/Body/Arm".
    /// </summary>
    public static string GetPath(Transform current)
    {
        if (current.parent == null)
            return "/" + current.name;

        return GetPath(current.parent) + "/" + current.name;
    }
}
