/*
 * Describes the shape of a map settings document. A header holds a name, a version, an optional
 * date and two turbo factors. One section follows for each of four maps, each with lists of
 * five-level rail, eight-level rail and eight-level turbo values stored as ints. The types carry
 * no logic, and AppGlobals.SetLevelsMaps reads only the first element of each list while ignoring
 * the header fields.
 */
using System;
using System.Collections.Generic;

namespace PelreRa.Classes
{
    public class MapSettings
    {
        public string Name { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Data is nullable, so a missing date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public DateTime? Data { get; set; }
        public double FattoreValoreTurbo { get; set; }
        public double FattoreIncrementoTurbo { get; set; }
        /// <summary>
        /// The four map section types have the same members but share no base type, so code that
        /// handles them must name each one, as SetLevelsMaps does.
        /// </summary>
        public Eco Eco { get; set; }
        public Sport Sport { get; set; }
        public Race Race { get; set; }
        public RacePlus RacePlus { get; set; }
    }

    public class Rail8
    {
        public int Level1 { get; set; }
        public int Level2 { get; set; }
        public int Level3 { get; set; }
        public int Level4 { get; set; }
        public int Level5 { get; set; }
        public int Level6 { get; set; }
        public int Level7 { get; set; }
        public int Level8 { get; set; }
    }

    public class Rail5
    {
        public int Level1 { get; set; }
        public int Level2 { get; set; }
        public int Level3 { get; set; }
        public int Level4 { get; set; }
        public int Level5 { get; set; }
    }

    public class Turbo
    {
        public int Level1 { get; set; }
        public int Level2 { get; set; }
        public int Level3 { get; set; }
        public int Level4 { get; set; }
        public int Level5 { get; set; }
        public int Level6 { get; set; }
        public int Level7 { get; set; }
        public int Level8 { get; set; }
    }

    public class Eco
    {
        public IList<Rail5> Rail5 { get; set; }
        public IList<Rail8> Rail8 { get; set; }
        public IList<Turbo> Turbo { get; set; }
    }

    public class Sport
    {
        public IList<Rail8> Rail8 { get; set; }
        public IList<Rail5> Rail5 { get; set; }
        public IList<Turbo> Turbo { get; set; }
    }

    public class Race
    {
        public IList<Rail8> Rail8 { get; set; }
        public IList<Rail5> Rail5 { get; set; }
        public IList<Turbo> Turbo { get; set; }
    }

    public class RacePlus
    {
        public IList<Rail8> Rail8 { get; set; }
        public IList<Rail5> Rail5 { get; set; }
        public IList<Turbo> Turbo { get; set; }
    }


}
