using System.Text.RegularExpressions;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The regular expressions shared by the definition checks, carried-forward texts and response
    /// texts, made once.
    /// </summary>
    public static class RegexStore
    {
        /// <summary>
        /// One token of a filter (test) definition, after CheckDefinitionsClass.StripExceptQuoted
        /// has taken out the white space. A token is either a control (group "control": "(",
        /// "n(" or "not(", ")", "." or "and", "+" or "or") or a test of one entry, written as
        /// DefTest.ToString writes it: "$" and the entry name (group "entry": a name, "[name]" or
        /// "'name'"), then "/" with "n" for a negative test (group "neg"), then one of
        /// <list type="bullet">
        /// <item>a special (group "special"): b (blank), s (single coded), m (multi coded),
        /// u (not valid), or a quoted text such as 'it''s';</item>
        /// <item>an optional operator &gt; &lt; = (group "compare") and a number (group "low"), or a
        /// range "low..high" or "low-high" (group "high");</item>
        /// <item>an optional operator and another entry in brackets (group "compvar"), "&gt;[Q2]".</item>
        /// </list>
        /// The "/" may be left out before an operator: "$Q1=3" is "$Q1/3", "$Q1&gt;[Q2]" is
        /// "$Q1/&gt;[Q2]".
        /// </summary>
        public static readonly Regex regexLogic = new Regex(
            @"\$(?<entry>\[[^\]]+\]|'(?:[^']|'')+'|[\p{L}_][\p{L}\p{N}_]*)" +
            @"(?:/(?<neg>n)?|(?=[<>=]))" +
            @"(?:=?(?<special>'(?:[^']|'')*')|(?<special>[bsmu])" +
            @"|(?<compare>[<>=])?" +
            @"(?:(?<low>-?\d+(?:[.,]\d+)?)(?:(?:\.\.|-)(?<high>-?\d+(?:[.,]\d+)?))?" +
            @"|(?<compvar>\[[^\]]+\])))" +
            @"|(?<control>not\(|n\(|and|or|[().+])",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Splits a text into pieces that together are the whole text: a carried-forward entry in
        /// square brackets (group "carry", brackets included, e.g. "[Q1]" or "[Q1 text]"), or any
        /// other run of text (group "rest").
        /// </summary>
        public static readonly Regex regexCarryForwardAll = new Regex(
            @"(?<carry>\[[^\[\]]+\])|(?<rest>[^\[]+|\[)",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// A carried-forward entry in square brackets (group "carry", brackets included).
        /// </summary>
        public static readonly Regex regexCarryForwardCheck = new Regex(
            @"(?<carry>\[[^\[\]]+\])",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// The column marks at the end of a response text: an identifier, one character in
        /// parentheses such as "(a)" (group "identifier"), and a column plus part between plus
        /// signs such as "+2+" (group "plus").
        /// </summary>
        public static readonly Regex regexGetColumnIdentifiers = new Regex(
            @"(?<identifier>\([^\s()]\))|(?<plus>\+[^+\r\n]+\+)",
            RegexOptions.CultureInvariant);
    }
}
