using System;
using System.Runtime.InteropServices;
using VBScriptEnvironment.ComObjects.ComCollections;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.TaskEvents
{
    [Guid("19A58BDC-09E0-403E-A7F5-F1BA49DBD371")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ITaskEventAggregator
    {
        /// <summary>
        /// A params array lets one script call pass any number of data values after the event name.
        /// </summary>
        void Raise(string eventName, params object[] eventData);
    }
}
