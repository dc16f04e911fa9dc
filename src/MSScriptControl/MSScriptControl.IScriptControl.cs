/*
 * Declares a COM script-control interface for setting the script language and limits, loading
 * script text, exposing host objects and calling a named procedure. With ComImport, TypeIdentifier
 * marks it for type equivalence by its GUID, and each member is reached through its fixed DispId.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSScriptControl
{
    [ComImport]
    [Guid("0E59F1D3-1FBE-11D0-8FF2-00A0D10038BC")]
    [TypeIdentifier]
    public interface IScriptControl
    {
        /// <summary>
        /// Each accessor repeats the property's DispId so that get and set reach the same dispatch
        /// member, and strings cross as BSTRs.
        /// </summary>
        [DispId(1500)]
        string Language
        {
            [DispId(1500)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1500)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        [DispId(1503)]
        int Timeout
        {
            [DispId(1503)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1503)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(1504)]
        bool AllowUI
        {
            [DispId(1504)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1504)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// Object is marshaled as IDispatch, so it must support late binding; AddMembers is false
        /// when omitted.
        /// </summary>
        [DispId(2500)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddObject([MarshalAs(UnmanagedType.BStr), In] string Name, [MarshalAs(UnmanagedType.IDispatch), In] object Object, [In] bool AddMembers = false);

        [DispId(2000)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddCode([MarshalAs(UnmanagedType.BStr), In] string Code);

        /// <summary>
        /// Parameters is passed by reference as an array, and the result returns as a VARIANT that
        /// arrives as a boxed object.
        /// </summary>
        [DispId(2003)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Run([MarshalAs(UnmanagedType.BStr), In] string ProcedureName, [In] ref object[] Parameters);
    }
}
