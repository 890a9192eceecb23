using System.Collections.Generic;

namespace PelreRa.Classes
{
    /// <summary>
    /// Shape of skins.json, the list of skins: the bundled copy, the one kept in
    /// Documents/themes/list and the server's.
    /// </summary>
    public class SkinJson
    {
        public string Version { get; set; }
        public List<Skin> Skin { get; set; }
    }

    public class Skin
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// A free skin can be downloaded without an unlock code.
        /// </summary>
        public bool Free { get; set; }
        /// <summary>
        /// Set by SkinViewModel when the skin's folder is on the phone.
        /// </summary>
        public bool Buyed { get; set; }
    }

    /// <summary>
    /// Result of MainPageApp.CheckListSkinVersion: the local list's path ("" when there is none)
    /// and whether a newer list was downloaded over it.
    /// </summary>
    public class ResponseSkinVersion
    {
        public string Path { get; set; }
        public bool Updated { get; set; }
    }

    /// <summary>
    /// The server's answer to a skin unlock code: Skins lists the unlocked codes, separated by '|'.
    /// </summary>
    public class ResponseSkinCode
    {
        public bool Error { get; set; }
        public string Skins { get; set; }
    }
}
