/*
 * Holds the Greek alphabet as consecutive triples of letter, English name and Chinese name. Each
 * column is exposed through GetListGroupMember with a group size of three and offsets 0, 1 and 2.
 */
using System.Collections.Generic;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class GreekLetteList
    {
        private static readonly List<string> GreekLettes = new List<string> { "Α", "Alpha", "阿尔法", "Β", "Beta", "贝塔", "Γ", "Gamma", "伽玛",
            "Δ", "Delta", "德尔塔", "Ε", "Epsilon", "伊普西隆",
            "Ζ", "Zeta", "戈塔", "Η", "Eta", "伊塔", "Θ", "Theta", "西塔",
            "Ι", "Iota", "约塔", "Κ", "Kappa", "卡帕", "Λ", "Lambda", "兰布达",
            "Μ", "Mu", "缪", "Ν", "Nu", "纽", "Ξ", "Xi", "克西",
            "Ο", "Omicron", "奥米克戎", "Π", "Pi", "派", "Ρ", "Rho", "肉",
            "Σ", "Sigma", "西格玛", "Τ", "Tau", "陶", "Υ", "Upsilon", "豫普西隆",
            "Φ", "Phi", "斐", "Χ", "Chi", "喜", "Ψ", "Psi", "普赛", "Ω", "Omega", "欧米伽" };

        /// <summary>
        /// Group size matching the triple layout of GreekLettes: 24 letters in 72 entries. Changing
        /// it without reshaping the list would mix the columns.
        /// </summary>
        private static int FeatureGroup = 3;
        public static IEnumerable<string> GreekLetteCharacters() => GreekLettes.GetListGroupMember(FeatureGroup, 0);
        public static IEnumerable<string> GreekLetteEnglishNames() => GreekLettes.GetListGroupMember(FeatureGroup, 1);
        public static IEnumerable<string> GreekLetteChineseNames() => GreekLettes.GetListGroupMember(FeatureGroup, 2);
    }
}
