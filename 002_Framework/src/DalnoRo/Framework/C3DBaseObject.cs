/*
 * Wraps a native scene object pointer and forwards queries about it (kind, ID, instancing,
 * geometry status, custom data) to Module1 entry points, each taking the stored m_native pointer.
 * The constructor takes the pointer together with an ownership flag. C3DCameraObject and
 * C3DDummyObject pass their own native pointers up to it, cast to this base type. Disposal goes
 * through Dispose(bool), which does work only when called with true.
 */
#pragma warning disable

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Runtime;
using System.Runtime.Versioning;
using System.Resources;
using NativeStandard;
using mootools;

namespace DalnoRo.Framework.Mootools
{
    // The class C3DBaseObject
    public partial class C3DBaseObject : IDisposable
    {
        // Declaration of the C3DBaseObject custom-types
        public enum OBJECT_KINDOF
        {
            /// <summary>
            /// Every kind except ALL is a distinct bit (1, 2, 4, 8), so kinds can be combined: MESH
            /// | CURVE is 3. ALL is -1, which has every bit set.
            /// </summary>
            OBJECT_ALL = -1,
            OBJECT_UNKNOWN = 0,
            OBJECT_MESH = 1,
            OBJECT_CURVE = 2,
            OBJECT_PATCH = 4,
            OBJECT_GROUP = 8
        }

        /// <summary>
        /// Set once by the constructor and protected, so subclasses can read it.
        /// </summary>
        protected bool m_ownsNativeObject;
        protected unsafe mootools.C3DBaseObject* m_native;

        public unsafe OBJECT_KINDOF GetKindOf()
        {
            // The native result is cast straight to the enum, so a value not declared here comes
            // back as an unnamed OBJECT_KINDOF value.
            return (OBJECT_KINDOF) ( Module1.C3DBaseObject___native_GetKindOf(m_native));
        } // C3DBaseObject::GetKindOf()

        public unsafe uint GetObjectID()
        {
            return Module1.C3DBaseObject___native_GetObjectID(m_native);
        } // C3DBaseObject::GetObjectID()

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool IsInstanciated()
        {
            return Module1.C3DBaseObject___native_IsInstanciated(m_native);
        } // C3DBaseObject::IsInstanciated()

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool IsGeomObject()
        {
            return Module1.C3DBaseObject___native_IsGeomObject(m_native);
        } // C3DBaseObject::IsGeomObject()

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool NativePtrEquals(C3DBaseObject p_object)
        {
            // Compares native addresses, so two distinct wrappers around the same native object
            // are equal. A null p_object throws NullReferenceException.
            return (IntPtr) ( m_native) == (IntPtr) ( p_object.m_native);
        } // C3DBaseObject::NativePtrEquals(C3DBaseObject p_object)

        public unsafe void SetIntCustomData(uint p_channelId, int p_data)
        {
            // Looks up the object's custom data container first, then stores p_data in it under
            // p_channelId.
            Module1.CCustomData___native_SetIntData(Module1.C3DBaseObject___native_GetCustomData(m_native), p_channelId, p_data);
        } // C3DBaseObject::SetIntCustomData(uint p_channelId, int p_data)

        // The class constructor
        internal unsafe C3DBaseObject(mootools.C3DBaseObject* p_object, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
        {
            m_ownsNativeObject = p_ownsNativeObject;
            m_native = p_object;
        } // C3DBaseObject::C3DBaseObject(C3DBaseObject* p_object, System.Boolean p_ownsNativeObject)

        internal unsafe mootools.C3DBaseObject* getNative()
        {
            return m_native;
        } // C3DBaseObject::getNative()

        // The class destructor
        protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            if (disposing)
            {
                __dispose();
            }
        } // C3DBaseObject::~C3DBaseObject()

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // C3DBaseObject::Dispose()
    }
}
