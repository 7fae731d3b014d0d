using System.Collections.Generic;
using System.Collections;
using TORLAVAN.View;
using TORLAVAN.Model;
using UnityEngine;
using TORLAVAN.UMA;
using TORLAVAN.Student.View.Components;
using TORLAVAN.Content;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Connects the gender, body-shape and skin-tone editors to one working recipe and applies or
    /// reloads it on the avatar.
    /// </summary>
    public class AvatarEditor : MonoBehaviour, IAvatarEditor
    {
        //..............................................................................
        #region Unity Inspector Lookup
        [Header("Editors")]
        /// <summary>
        /// The GenderEditor field
        /// </summary>
        [SerializeField]
        private GenderEditor genderEditor = null;
        /// <summary>
        /// The CharacterEditor field
        /// </summary>
        [SerializeField]
        private CharacterEditor characterEditor = null;
        /// <summary>
        /// The SkinToneEditor field
        /// </summary>
        [SerializeField]
        private SkinToneEditor skinToneEditor = null;
        #endregion
        //..............................................................................
        /// <summary>
        /// The working recipe for the avatar
        /// This is get only here so we can't mess with it externally
        /// </summary>
        public UMACharacterRecipe WorkingRecipe { get; private set; }
        /// <summary>
        /// The avatar field
        /// </summary>
        private UMACharacterController Avatar;
        /// <summary>
        /// Init the colletions of things we need from the world and pass it on to the relevant UI parts
        /// </summary>
        /// <param name="characterRecipe">The persisted recipe</param>
        /// <param name="avatar">The UMA avatar</param>
        public void Initialize(UMACharacterRecipe characterRecipe, UMACharacterController avatar)
        {
            // Intended to run once per instance. The recipeCache.Add below throws
            // ArgumentException if this gender is already cached, e.g. on a second call.
            WorkingRecipe = characterRecipe;
            Avatar        = avatar;

            // Add the current gender's recipe to the cache so it is reused when switching back to it.
            recipeCache.Add(WorkingRecipe.gender, WorkingRecipe);

            // Hook up the UI for changing the body proportions
            characterEditor.BodyProportionsChangedEvent += HandleBodyProportionsChangedEvent;

            // Hook up the UI for changing the gender on this character
            genderEditor.GenderChangedEvent += HandleGenderChangedEvent;

            // Hook up the UI for changing the skin tone
            skinToneEditor.SkinToneChangedEvent += HandleSkinToneChangedEvent;

            // Hook up the UI for changing the monster skin tone
            skinToneEditor.MonsterSkinToneChangedEvent += HandleMonsterSkinToneChangedEvent;

            // The child editors are initialised after the handlers are hooked up, so events they
            // raise during their own Initialize already reach this editor.
            genderEditor.Initialize(this);
            characterEditor.Initialize(this);
            skinToneEditor.Initialize(this);
        }
        #region Event handlers
        /// <summary>
        /// Handle skin tone changes
        /// </summary>
        /// <param name="newSkinTone">The new skin tone</param>
        private void HandleSkinToneChangedEvent(SkinTone newSkinTone)
        {
            // The recipe is updated first, then listeners are notified, then it is applied with
            // true, where body changes pass false. Every event starts with an empty handler, so
            // invoking it without subscribers is safe.
            WorkingRecipe.skinColour = newSkinTone.Tone;

            // Let any other listeners know about this change too
            SkinToneChangedEvent(newSkinTone);

            // We only need to apply the Recipe and pass that through
            UMAProxy.instance.ApplyRecipe(Avatar.umaData,
                                          WorkingRecipe,
                                          true);
        }

        /// <summary>
        /// Handle monster skin tone changes by loading the monster recipe
        /// and keeping the current body proportions
        /// </summary>
        /// <param name="index">The monster skin tone index</param>
        private void HandleMonsterSkinToneChangedEvent(int index)
        {
            // Resources.Load returns null when no asset exists under that name, and the next lines
            // would then throw.
            var monsterRecipe = Resources.Load<UMACharacterRecipe>(UMADefsAvatars.GetRecipeNameForMonsterStudent(index));

            WorkingRecipe = monsterRecipe;

            // Body values come from the character editor's current state, not from the previous
            // WorkingRecipe, so the monster keeps the shape shown in the UI.
            var currentValues = characterEditor.GetCurrentDNAValues();
            WorkingRecipe.dnaShape.armLength   = currentValues.arm;
            WorkingRecipe.dnaShape.legLength   = currentValues.leg;
            WorkingRecipe.dnaShape.bodyLength  = currentValues.body;
            WorkingRecipe.dnaShape.bellySize   = currentValues.belly;
            WorkingRecipe.dnaShape.JawSize     = currentValues.jaw;

            // A monster change needs a full character reload, unlike proportions and skin tone,
            // which only reapply the recipe.
            StartCoroutine(RefreshAndUpdate());
        }

        /// <summary>
        /// Handle proportion changes
        /// </summary>
        /// <param name="newValues">The new proportions</param>
        private void HandleBodyProportionsChangedEvent(CharacterDNAValues newValues)
        {
            // Edits the working recipe in place and reapplies it without reloading the character.
            WorkingRecipe.dnaShape.armLength  = newValues.arm;
            WorkingRecipe.dnaShape.legLength  = newValues.leg;
            WorkingRecipe.dnaShape.bodyLength = newValues.body;
            WorkingRecipe.dnaShape.bellySize  = newValues.belly;
            WorkingRecipe.dnaShape.JawSize    = newValues.jaw;

            // We only need to apply the Recipe and pass that through
            UMAProxy.instance.ApplyRecipe(Avatar.umaData, WorkingRecipe, false);
        }

        /// <summary>
        /// Handle gender changes, also ensuring we"re only loading the gender recipe once,
        /// and it stays in the cache otherwise for performance.
        /// </summary>
        /// <param name="newGender">The new Gender</param>
        private void HandleGenderChangedEvent(CharacterGender newGender)
        {
            // Remember to get the preloaded recipe to use it!
            if (!recipeCache.ContainsKey(newGender))
            {
                // Set the stuff we want to a clone here, so we don't modify any shared data in our cache
                var recipeClone = Resources.Load<UMACharacterRecipe>(UMADefsAvatars.GetRecipeNameForStudent(newGender,
                                                                                                             ItemProxy.instance.CurrentUMAType)).Clone();

                // We need a few things from the working recipe too
                recipeClone.skinColour = WorkingRecipe.skinColour;
                // The clone keeps the loaded Resources asset unmodified. Each gender's entry is
                // built only once, with the UMA type current at that moment; later type changes do
                // not rebuild cached entries.
                recipeClone.dnaShape   = WorkingRecipe.dnaShape;
                recipeClone.gender     = newGender;

                // Add it to the cache for future use
                recipeCache.Add(newGender, recipeClone);
            }

            // Preserve
            var oldRecipe = WorkingRecipe;

            // Now update the working recipe from cache
            WorkingRecipe          = recipeCache[newGender];
            // Cached recipes also receive the current shape and skin. For example, switching A→B→A
            // returns A's cached recipe carrying the shape and tone last set while on B.
            WorkingRecipe.dnaShape = oldRecipe.dnaShape;
            WorkingRecipe.skinColour = oldRecipe.skinColour;

            // And broadcast the GenderChangedEvent
            GenderChangedEvent(WorkingRecipe.gender);
            // GenderChangedEvent fires before the reload finishes. AvatarUpdatedEvent fires once
            // it has.
            StartCoroutine(RefreshAndUpdate());
        }

        /// <summary>
        /// This will load the character from scratch and update the view with the working recipe
        /// </summary>
        private IEnumerator RefreshAndUpdate()
        {
            // Waits for LoadCharacter to finish, keeping the avatar's current race.
            yield return Avatar.LoadCharacter(WorkingRecipe, Avatar.race, false);

            // Now the avatar and editor are ready and working
            AvatarUpdatedEvent();
        }
        #endregion
        #region MVC events used by the avatar editor child views
        /// <summary>
        /// The offical event for when the OverlaySetupStudentEditAvatar has changed the gender of the UMA
        /// </summary>
        public event System.Action<CharacterGender> GenderChangedEvent = a => { };

        /// <summary>
        /// The offical event for when the OverlaySetupStudentEditAvatar has changed the skin tone of the UMA
        /// </summary>
        public event System.Action<SkinTone> SkinToneChangedEvent = a => { };

        /// <summary>
        /// The offical event for when the OverlaySetupStudentEditAvatar has loaded a new UMA and updated it
        /// </summary>
        public event System.Action AvatarUpdatedEvent = () => { };
        #endregion
        #region Private Methods
        /// <summary>
        /// Cache of the recipes per gender, so each gender recipe is only loaded once.
        /// </summary>
        private Dictionary<CharacterGender, UMACharacterRecipe> recipeCache = new Dictionary<CharacterGender, UMACharacterRecipe>();
        #endregion
    }
}
