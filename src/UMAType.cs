/// <summary>
/// Avatar and guide look of a course, parsed by name from the server's avatarType and guideType.
/// None marks items shared by every type.
/// </summary>
public enum UMAType
{
    None, Default, AdultLevel1n2, YoungAdultLevel3n4, YoungAdultLevel5n6, MeerKat, Monster
}
