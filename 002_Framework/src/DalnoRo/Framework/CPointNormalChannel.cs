/*
 * Extends CChannel with access to a normal channel's vector list and face list, wrapping each in a
 * fresh non-owning object on every call. It casts the shared m_native to the normal channel type
 * for those calls, and getNative does the same cast for callers.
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
	// The class CPointNormalChannel
	public class CPointNormalChannel : CChannel
	{
		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CChannel___native_vector_dtor_0(m_native));
				Module1.CChannel___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// The flag is the protected one from CChannel. Clearing it here makes CChannel's
				// own __dispose, reached next through base.Dispose(true), skip its free, so an
				// owned channel is released only once.
				m_ownsNativeObject = false;
			}
		} // CPointNormalChannel::__dispose()

		// CPointNormalChannel::GetNormalVectorList
		public unsafe C3DVectorList GetNormalVectorList()
		{
			// Passing false means disposing the returned list wrapper frees nothing.
			return new C3DVectorList(Module1.CPointNormalChannel___native_GetVectorList((mootools.CPointNormalChannel*) ( m_native)), false);
		} // CPointNormalChannel::GetNormalVectorList()

		public unsafe CNormalFaceList GetNormalFaceList()
		{
			// Each call builds a new CNormalFaceList over the same native list, so wrappers from
			// separate calls are distinct objects.
			return new CNormalFaceList(Module1.CPointNormalChannel___native_GetFaceList((mootools.CPointNormalChannel*) ( m_native)), false);
		} // CPointNormalChannel::GetNormalFaceList()

		// The class constructor
		internal unsafe CPointNormalChannel(mootools.CPointNormalChannel* p_channel, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base((mootools.CChannel*) ( p_channel), p_ownsNativeObject)
		{
		} // CPointNormalChannel::CPointNormalChannel(CPointNormalChannel* p_channel, System.Boolean p_ownsNativeObject)

		// The class destructor
		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					__dispose();
				}
				finally
				{
					// Runs even if __dispose throws, so the base cleanup is never skipped.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		} // CPointNormalChannel::~CPointNormalChannel()

		internal unsafe mootools.CPointNormalChannel* getNative()
		{
			return (mootools.CPointNormalChannel*) ( m_native);
		} // CPointNormalChannel::getNative()
	} // CPointNormalChannel
} // DalnoRo.Framework.Mootools
