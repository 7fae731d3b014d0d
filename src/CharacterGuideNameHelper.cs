/*
 * Maps a guide choice to a display name that depends on the character type: the MeerKat type uses
 * Mimi and Dylan, and every other type uses Maisie and Jet.
 */
using TORLAVAN;

public static class CharacterGuideNameHelper
{
    public static string GetGuideName(UMAType umaType, CharacterGuide characterGuide)
    {
        if (umaType != UMAType.MeerKat)
            return GetGuideNameForDefaultOrMonster(characterGuide);
        return GetGuideNameForMeerkat(characterGuide);
    }

    private static string GetGuideNameForDefaultOrMonster(CharacterGuide characterGuide)
    {
        // None and any unlisted value fall back to the Maise guide's name, so a name is always
        // returned.
        switch (characterGuide)
        {
            case CharacterGuide.None:
            case CharacterGuide.Maise:
                return "Maisie";
            case CharacterGuide.Jet:
                return "Jet";
            default:
                return "Maisie";
        }
    }

    private static string GetGuideNameForMeerkat(CharacterGuide characterGuide)
    {
        switch (characterGuide)
        {
            case CharacterGuide.None:
            case CharacterGuide.Maise:
                return "Mimi";
            case CharacterGuide.Jet:
                return "Dylan";
            default:
                return "Mimi";
        }
    }
}
