/*
 * Frees the native object at most once, and only when this wrapper owns it; clearing the flag
 * makes a second call do nothing.
 */
#pragma warning disable

using System;
using NativeStandard;
using mootools;

namespace DalnoRo.Framework.Mootools
{
    // The native part of the class C3DBaseObject
    public partial class C3DBaseObject
    {
        private unsafe void __dispose()
        {
            if (m_ownsNativeObject)
            {
                Module1.@delete(m_native);
                m_ownsNativeObject = false;
            }
        } // C3DBaseObject::__dispose()
    }
}
