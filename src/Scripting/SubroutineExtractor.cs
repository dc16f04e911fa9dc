/*
 * Pulls every Sub and Function block out of VBScript text; each lazy match ends at the first End
 * Sub or End Function, so "x=1 Sub A ... End Sub y=2" yields ["Sub A ... End Sub"] and leaves "x=1
 * y=2".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VBScriptEnvironment.Scripting
{
    public class SubroutineExtractor
    {
        static readonly Regex _extractSubroutineRegex = new Regex(@"\b(?:(?:Public|Private)\s+)?(Function\s+.*?End\s+Function|Sub\s+.*?End\s+Sub)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public List<string> ExtractFunctions(string script, out string outputScript)
        {
            var res = new List<string>();

            outputScript = _extractSubroutineRegex.Replace(script, m =>
             {
                 res.Add(m.Value);
                 return "";
             });

            return res;
        }
    }
}
