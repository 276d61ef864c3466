/*
 * Wraps a native dummy object as a C3DBaseObject, passing the pointer, cast to the base native
 * type, and the ownership flag to the base constructor. getNative casts m_native back to the dummy
 * type, and Dispose hands all cleanup to the base class.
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
	// The class C3DDummyObject
	public class C3DDummyObject : C3DBaseObject
	{
		private void __dispose()
		{
		} // C3DDummyObject::__dispose()

		// The class constructor
		internal unsafe C3DDummyObject(C3DDummy* p_object, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base((mootools.C3DBaseObject*) ( p_object), p_ownsNativeObject)
		{
		} // C3DDummyObject::C3DDummyObject(C3DDummy* p_object, System.Boolean p_ownsNativeObject)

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
					// Placed in finally so the base disposal still happens if the try block
					// throws.
					base.Dispose(true);
				}
			}
			else
			{
				// The false path only forwards to the base, which frees nothing then.
				base.Dispose(false);
			}
		} // C3DDummyObject::~C3DDummyObject()

		internal unsafe C3DDummy* getNative()
		{
			return (C3DDummy*) ( m_native);
		} // C3DDummyObject::getNative()
	} // C3DDummyObject
} // DalnoRo.Framework.Mootools
