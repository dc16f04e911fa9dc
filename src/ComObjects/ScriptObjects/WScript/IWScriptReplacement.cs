/*
 * Dispatch interface for an Echo call taking any number of values and an OnEcho event that
 * receives those same values.
 */
using System;
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.WScript
{
    [ComVisible(true)]
    [Guid("0E9D6522-9069-493E-B5D6-73899B84740F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWScriptReplacement
    {
        event Action<object[]> OnEcho;

        void Echo(params object[] args);
    }
}
