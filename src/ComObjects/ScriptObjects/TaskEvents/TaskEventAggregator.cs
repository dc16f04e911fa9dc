/*
 * Turns a Raise call from script into a BusinessEvent and passes it to OnEvent subscribers; with
 * no subscriber the call does nothing.
 */
using System;
using System.Linq;
using CloudStairsFramework.Domain.Runtime;
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.TaskEvents
{
    [ComVisible(true)]
    [Guid("0EB05ED1-5AB5-4458-A4D3-6D89595CD7CB")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(ITaskEventAggregator))]
    public class TaskEventAggregator : ITaskEventAggregator
    {
        public event Action<BusinessEvent> OnEvent;
        
        public void Raise(string eventName, params object[] eventData)
        {
            // Each value becomes its string form and null becomes an empty string, so
            // Raise("Saved", 5, null) yields data ["5", ""].
            OnEvent?.Invoke(new BusinessEvent(
                eventName,
                eventData.Select(e=>(e??"").ToString()).ToArray()
                ));
        }
    }
}
