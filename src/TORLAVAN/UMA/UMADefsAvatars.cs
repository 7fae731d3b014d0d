/*
 * Turns a character gender and UMA type, or a monster index, into a recipe path under UMA/Recipes.
 * GetRecipeNameForStudent picks one helper per tier from umaType, and that helper picks the girl
 * or the boy path. GetRecipeNameForMonsterStudent forwards to a switch over indexes 0 to 3.
 * Nothing is stored between calls. Every result comes from the constants below.
 */
using UMA;
using UnityEngine;

namespace TORLAVAN.UMA
{
    public static class UMADefsAvatars
    {
        /// <summary>
        /// These are bare recipe names with no folder prefix, while the lookup methods below return
        /// the full UMA/Recipes paths.
        /// </summary>
        public const string kRecipeBoy       = "RecipeBoy";
        public const string kRecipeGirl      = "RecipeRosie";
        public const string UMA_DEFAULT_BOY  = "UMA/Recipes/RecipeBoy";
        public const string UMA_DEFAULT_GIRL = "UMA/Recipes/RecipeRosie";
        
        public const string UMA_DEFAULT_BOY_3And4  = "UMA/Recipes/RecipeBoy_L3&4";
        public const string UMA_DEFAULT_GIRL_3And4 = "UMA/Recipes/RecipeRosie_L3&4";
        
        public const string UMA_DEFAULT_BOY_5And6  = "UMA/Recipes/RecipeBoy_L5&6";
        public const string UMA_DEFAULT_GIRL_5And6 = "UMA/Recipes/RecipeRosie_L5&6";

        /// <summary>
        /// The numbers in these names are not indexes: GetAvatarForMonster reaches them through
        /// indexes 0, 1, 2 and 3.
        /// </summary>
        public const string UMA_MONSTER_DEFAULT_1  = "UMA/Recipes/RecipeMonsterDefault1";
        public const string UMA_MONSTER_DEFAULT_4  = "UMA/Recipes/RecipeMonsterDefault4";
        public const string UMA_MONSTER_DEFAULT_6  = "UMA/Recipes/RecipeMonsterDefault6";
        public const string UMA_MONSTER_DEFAULT_11 = "UMA/Recipes/RecipeMonsterDefault11";

        /// <summary>
        /// Any umaType without its own case, such as MeerKat or Monster, falls into the Default
        /// tier; for example, (Girl, YoungAdultLevel3n4) returns
        /// "UMA/Recipes/RecipeRosie_L3&amp;4", while (Girl, Monster) returns
        /// "UMA/Recipes/RecipeRosie".
        /// </summary>
        public static string GetRecipeNameForStudent(CharacterGender gender, UMAType umaType)
        {
            // Every branch of the switch assigns result, so this empty string is never returned.
            string result = "";

            switch (umaType)
            {
                case UMAType.Default:
                default:
                    result = GetAvatarForDefault(gender);
                    break;
                case UMAType.YoungAdultLevel3n4:
                    result = GetAvatarForL3And4(gender);
                    break;
                case UMAType.YoungAdultLevel5n6:
                    result = GetAvatarForL5And6(gender);
                    break;
            }
            
            return result;
        }

        /// <summary>
        /// For example, index 2 returns RecipeMonsterDefault6, while -1 or 4 both return
        /// RecipeMonsterDefault1.
        /// </summary>
        public static string GetRecipeNameForMonsterStudent(int index)
        {
            return GetAvatarForMonster(index);
        }
        
        private static string GetAvatarForDefault(CharacterGender gender)
        {
            string recipeName;
            switch (gender)
            {
                case CharacterGender.Girl:
                    recipeName = UMA_DEFAULT_GIRL;
                    break;
                case CharacterGender.Boy:
                // None and any gender value without a case get the boy recipe; only Girl gets the
                // girl path.
                case CharacterGender.None:
                default:
                    recipeName = UMA_DEFAULT_BOY;
                    break;
            }

            return recipeName;
        }

        private static string GetAvatarForL3And4(CharacterGender gender)
        {
            string recipeName;
            switch (gender)
            {
                case CharacterGender.Girl:
                    recipeName = UMA_DEFAULT_GIRL_3And4;
                    break;
                case CharacterGender.Boy:
                case CharacterGender.None:
                default:
                    recipeName = UMA_DEFAULT_BOY_3And4;
                    break;
            }

            return recipeName;
        }

        private static string GetAvatarForL5And6(CharacterGender gender)
        {
            string recipeName;
            switch (gender)
            {
                case CharacterGender.Girl:
                    recipeName = UMA_DEFAULT_GIRL_5And6;
                    break;
                case CharacterGender.Boy:
                case CharacterGender.None:
                default:
                    recipeName = UMA_DEFAULT_BOY_5And6;
                    break;
            }

            return recipeName;
        }
        
        private static string GetAvatarForMonster(int index)
        {
            switch (index)
            {
                // The default label shares case 0, so any index outside 1 to 3 gives
                // RecipeMonsterDefault1.
                case 0:
                default:
                    return UMA_MONSTER_DEFAULT_1;
                
                case 1:
                    return UMA_MONSTER_DEFAULT_4;
                
                case 2:
                    return UMA_MONSTER_DEFAULT_6;
                
                case 3:
                    return UMA_MONSTER_DEFAULT_11;
                    
            }
            
        }
        
    }
}
