/*
 * Holds one string for handing to COM as an object; ToString returns the stored string unchanged,
 * including null.
 */
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects
{
    [ComVisible(true)]
    public class ComStringWrapper
    {
        private string _wrappedString;

        public ComStringWrapper(string value)
        {
            _wrappedString = value;
        }

        public override string ToString()
        {
            return _wrappedString;
        }
    }
}
