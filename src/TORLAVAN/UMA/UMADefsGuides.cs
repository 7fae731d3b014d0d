/*
 * Chooses the guide character's recipe path from a CharacterGuide and a UMAType, and can load that
 * recipe. GetRecipeNameForGuide picks one of five per-type helpers from umaType, and logs the
 * request and the path it gets. Each helper maps Jet and Maise to its own pair of paths. For None
 * or an unknown guide, the Default, MeerKat and Monster helpers return the Maisie path, but both
 * young-adult helpers return the Jet path. GetRecipeForGuide passes the chosen path to
 * Resources.Load.
 */
using UMA;
using UnityEngine;

namespace TORLAVAN.UMA
{
    public static class UMADefsGuides
    {
        /// <summary>
        /// Each UMAType has a Jet and Maisie pair of paths; the dispatcher picks the pair and the
        /// helper picks one path from it.
        /// </summary>
        public const string UMA_GUIDE_JET   = "UMA/Recipes/RecipeJetHelloFriends";
        public const string UMA_GUIDE_MAISIE   = "UMA/Recipes/RecipeMaiseHelloFriends";
        
        public const string UMA_GUIDE_JET_MONSTER  = "UMA/Recipes/RecipeJetMonster";
        public const string UMA_GUIDE_MAISIE_MONSTER  = "UMA/Recipes/RecipeMaiseMonster";
        
        public const string UMA_GUIDE_JET_MEERKAT = "UMA/Recipes/RecipeJetMeerkat";
        public const string UMA_GUIDE_MAISIE_MEERKAT = "UMA/Recipes/RecipeMaiseMeerkat";
        
        public const string UMA_GUIDE_JET_YOUNGADULTL3N4  = "UMA/Recipes/RecipeFancyDressGuideJet";
        public const string UMA_GUIDE_MAISIE_YOUNGADULTL3N4  = "UMA/Recipes/RecipeFancyDressGuideMaisie";
        
        public const string UMA_GUIDE_JET_YOUNGADULTL5N6   = "UMA/Recipes/RecipeTeensGuideJet";
        public const string UMA_GUIDE_MAISIE_YOUNGADULTL5N6   = "UMA/Recipes/RecipeTeensGuideMaisie";
        
        /// <summary>
        /// An umaType without its own case uses the Default helper; for example, (Jet, Monster)
        /// gives "UMA/Recipes/RecipeJetMonster", and (None, YoungAdultLevel5n6) gives
        /// "UMA/Recipes/RecipeTeensGuideJet".
        /// </summary>
        public static string GetRecipeNameForGuide(CharacterGuide guide, UMAType umaType)
        {
            // Every branch assigns result, so the empty string never reaches the second log line
            // or the caller.
            string result = "";
            Debug.Log($"[UMADefs] Get Recipe Name for UMAType: {umaType} with guide: {guide}");
            switch (umaType)
            {
                case UMAType.Default:
                default:
                    result = GetDefaultRecipeForGuide(guide);
                    break;
                case UMAType.MeerKat:
                    result = GetMeerkatRecipeForGuide(guide);
                    break;
                case UMAType.Monster:
                    result = GetMonsterRecipeForGuide(guide);
                    break;
                case UMAType.YoungAdultLevel3n4:
                    result = GetYoungAdultLevel3n4RecipeForGuide(guide);
                    break;
                case UMAType.YoungAdultLevel5n6:
                    result = GetYoungAdultLevel5n6RecipeForGuide(guide);
                    break;
            }

            Debug.Log($"[UMADef] Guide: {guide} - Path: {result}");
            
            return result;
        }

        private static string GetDefaultRecipeForGuide(CharacterGuide guide)
        {
            switch (guide)
            {
                case CharacterGuide.Jet:
                    return UMA_GUIDE_JET;
                case CharacterGuide.Maise:
                    return UMA_GUIDE_MAISIE;
                // The default label sits next to None, so an unknown guide value also gets the
                // Maisie recipe.
                default:
                case CharacterGuide.None:
                    return UMA_GUIDE_MAISIE;
            }
        }
        
           
        private static string GetMeerkatRecipeForGuide(CharacterGuide guide)
        {
            switch (guide)
            {
                case CharacterGuide.Jet:
                    return UMA_GUIDE_JET_MEERKAT;
                case CharacterGuide.Maise:
                    return UMA_GUIDE_MAISIE_MEERKAT;
                // The fallback is the same as in the Default helper: Maisie's meerkat recipe.
                default:
                case CharacterGuide.None:
                    return UMA_GUIDE_MAISIE_MEERKAT;
            }
        }

        private static string GetMonsterRecipeForGuide(CharacterGuide guide)
        {
            switch (guide)
            {
                case CharacterGuide.Jet:
                    return UMA_GUIDE_JET_MONSTER;
                case CharacterGuide.Maise:
                    return UMA_GUIDE_MAISIE_MONSTER;
                // The fallback is Maisie's monster recipe.
                default:
                case CharacterGuide.None:
                    return UMA_GUIDE_MAISIE_MONSTER;
            }
        }
        private static string GetYoungAdultLevel3n4RecipeForGuide(CharacterGuide guide)
        {
            switch (guide)
            {
                case CharacterGuide.Jet:
                    return UMA_GUIDE_JET_YOUNGADULTL3N4;
                case CharacterGuide.Maise:
                    return UMA_GUIDE_MAISIE_YOUNGADULTL3N4;
                // Here the fallback is Jet, unlike the Default, MeerKat and Monster helpers, which
                // fall back to Maisie.
                default:
                case CharacterGuide.None:
                    return UMA_GUIDE_JET_YOUNGADULTL3N4;
            }
        }
        
        private static string GetYoungAdultLevel5n6RecipeForGuide(CharacterGuide guide)
        {
            switch (guide)
            {
                case CharacterGuide.Jet:
                    return UMA_GUIDE_JET_YOUNGADULTL5N6;
                case CharacterGuide.Maise:
                    return UMA_GUIDE_MAISIE_YOUNGADULTL5N6;
                // This follows the L3n4 helper and falls back to Jet.
                default:
                case CharacterGuide.None:
                    return UMA_GUIDE_JET_YOUNGADULTL5N6;
            }
        }

        /// <summary>
        /// Resources.Load returns null when no asset of type UMACharacterRecipe exists at the path,
        /// so callers must check the result.
        /// </summary>
        public static UMACharacterRecipe GetRecipeForGuide(CharacterGuide guide, UMAType umaType)
        {
            return Resources.Load<UMACharacterRecipe>(GetRecipeNameForGuide(guide, umaType));
        }
    }
}
