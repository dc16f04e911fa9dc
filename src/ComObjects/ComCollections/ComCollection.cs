/*
 * A list of objects made visible to COM through late-bound dispatch so script code can use it; the
 * second constructor copies every item of the given sequence.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects.ComCollections
{
    [ComVisible(true)]
    [Guid("03C989BB-B5FB-4AE0-8B5B-0CF54C16426C")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(ICollection))]
    public class ComCollection : List<object>, ICollection
    {
        public ComCollection() { }

        public ComCollection(IEnumerable<dynamic> collection)
        {
            AddRange(collection);
        }
    }
}
