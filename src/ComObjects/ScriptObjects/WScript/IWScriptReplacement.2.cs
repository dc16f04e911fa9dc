using System;
using System.Runtime.InteropServices;
using VBScriptEnvironment.ComObjects.ComCollections;

namespace VBScriptEnvironment.ComObjects.ScriptObjects.WScript
{
    [Guid("541E4CA3-AA07-4422-BD8F-0D46BA7996C8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IWScriptReplacement
    {

        /// <summary>
        /// A params array lets a script echo any number of values in one call, as with the usual
        /// script host.
        /// </summary>
        void Echo( params object[] args);

    }

}
