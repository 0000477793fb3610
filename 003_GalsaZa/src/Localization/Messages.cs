namespace Localization
{
    /// <summary>
    /// The part's hidden strings. Each member returns a placeholder, not the hidden text: its own
    /// name, and for aG and ag (read as GUIDs) a GUID made of the name's character codes.
    /// </summary>
    internal static class Messages
    {
        internal static string @as() => "as";
        internal static string U() => "U";
        internal static string V() => "V";
        internal static string W() => "W";
        internal static string X() => "X";
        internal static string Y() => "Y";
        internal static string Z() => "Z";
        internal static string aA() => "aA";
        internal static string aB() => "aB";
        internal static string aC() => "aC";
        internal static string aD() => "aD";
        internal static string aE() => "aE";
        internal static string aF() => "aF";
        internal static string aG() => "61470000-0000-0000-0000-000000000000";
        internal static string aM() => "aM";
        internal static string aN() => "aN";
        internal static string aO() => "aO";
        internal static string aP() => "aP";
        internal static string aQ() => "aQ";
        internal static string aR() => "aR";
        internal static string aS() => "aS";
        internal static string aT() => "aT";
        internal static string aU() => "aU";
        internal static string aV() => "aV";
        internal static string aW() => "aW";
        internal static string aX() => "aX";
        internal static string aa() => "aa";
        internal static string ab() => "ab";
        internal static string ac() => "ac";
        internal static string ad() => "ad";
        internal static string ae() => "ae";
        internal static string af() => "af";
        internal static string ag() => "61670000-0000-0000-0000-000000000000";
        internal static string am() => "am";
        internal static string an() => "an";
        internal static string ao() => "ao";
        internal static string ap() => "ap";
        internal static string aq() => "aq";
        internal static string ar() => "ar";
        internal static string at() => "at";
        internal static string au() => "au";
        internal static string av() => "av";
        internal static string aw() => "aw";
        internal static string ax() => "ax";
        internal static string u() => "u";
        internal static string v() => "v";
        internal static string w() => "w";
        internal static string x() => "x";
        internal static string y() => "y";
        internal static string z() => "z";
    }
}
