/*
 * Pairs a level key and display name with its list of units, all stored by reference as given.
 */
using System.Collections.Generic;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class LevelVO
    {
        public readonly string DisplayName;
        public readonly string Level;
        public readonly List<UnitVO> Units;

        public LevelVO(string displayName, string level, List<UnitVO> units)
        {
            DisplayName = displayName;
            Level = level;
            Units = units;
        }
    }
}
