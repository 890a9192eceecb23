/*
 * Holds one map's levels as flat int properties: five LevelRailOld values from a Rail5 entry,
 * eight LevelRail values from Rail8 and eight LevelTurbo values from Turbo. All of them stay 0
 * until AppGlobals.SetLevelsMaps fills them.
 */
namespace PelreRa.Classes
{
    public class MapValues
    {
        public int LevelRailOld1 { get; set; }
        public int LevelRailOld2 { get; set; }
        public int LevelRailOld3 { get; set; }
        public int LevelRailOld4 { get; set; }
        public int LevelRailOld5 { get; set; }

        public int LevelRail1 { get; set; }
        public int LevelRail2 { get; set; }
        public int LevelRail3 { get; set; }
        public int LevelRail4 { get; set; }
        public int LevelRail5 { get; set; }
        public int LevelRail6 { get; set; }
        public int LevelRail7 { get; set; }
        public int LevelRail8 { get; set; }

        public int LevelTurbo1 { get; set; }
        public int LevelTurbo2 { get; set; }
        public int LevelTurbo3 { get; set; }
        public int LevelTurbo4 { get; set; }
        public int LevelTurbo5 { get; set; }
        public int LevelTurbo6 { get; set; }
        public int LevelTurbo7 { get; set; }
        public int LevelTurbo8 { get; set; }
    }
}
