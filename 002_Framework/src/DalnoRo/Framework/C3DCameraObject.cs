/*
 * Wraps a native camera as a C3DBaseObject, handing its pointer (cast to the base native type) and
 * ownership flag to the base constructor. getNative casts the shared m_native back to the camera
 * type, and all real cleanup is left to the base class.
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
using System.Runtime.ExceptionServices;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DCameraObject
	public class C3DCameraObject : C3DBaseObject
	{
		private void __dispose()
		{
		} // C3DCameraObject::__dispose()

		// The class constructor
		internal unsafe C3DCameraObject(C3DCamera* p_object, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base((mootools.C3DBaseObject*) ( p_object), p_ownsNativeObject)
		{
		} // C3DCameraObject::C3DCameraObject(C3DCamera* p_object, System.Boolean p_ownsNativeObject)

		// The class destructor
		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
				}
				finally
				{
					// The finally block makes base.Dispose(true) run even if the try block throws.
					base.Dispose(true);
				}
			}
			else
			{
				// With false the base class is still told, and it does nothing in that case.
				base.Dispose(false);
			}
		} // C3DCameraObject::~C3DCameraObject()

		internal unsafe C3DCamera* getNative()
		{
			return (C3DCamera*) ( m_native);
		} // C3DCameraObject::getNative()
	} // C3DCameraObject
} // DalnoRo.Framework.Mootools
