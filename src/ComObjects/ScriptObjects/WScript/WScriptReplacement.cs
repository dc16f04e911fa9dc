/*
 * Stands in for a script host's echo: Echo hands its argument array unchanged to OnEcho
 * subscribers and does nothing when none are attached.
 */
using System;
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.WScript
{
    [ComVisible(true)]
    [Guid("0E9D6522-9069-493E-B5D6-73899B84740E")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(IWScriptReplacement))]
    public class WScriptReplacement : IWScriptReplacement
    {
        public event Action<object[]> OnEcho;
        
        public void Echo(params object[] args)
        {
            OnEcho?.Invoke(args);
        }
    }
}
