/*
 * Exposes a read-only view of a collection to COM clients through IDispatch, with an integer
 * indexer and Count, for late-bound script access.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ComCollections
{
    [Guid("84901997-A9AC-4640-B741-557E29B9E622")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ICollection
    {

        Object this[int index]{
            get;
        }

        int Count {
            get;
        }

    }
}
