/*
 * Dispatch interface with the single Raise call through which script code reports a named event
 * carrying any number of values.
 */
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.TaskEvents
{
    [ComVisible(true)]
    [Guid("0EB05ED1-5AB5-4458-A4D3-6D89595CD7CA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskEventAggregator
    {
        void Raise(string eventName, params object[] eventData);
    }
}
