/*
 * Base wrapper for a native channel. It holds the pointer and ownership flag, both protected so
 * subclasses such as CPointNormalChannel can use them. Dispose(true) frees the native channel only
 * when it is owned, and getNativeChannel exposes the raw pointer.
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
	// The class CChannel
	public class CChannel : IDisposable
	{
		/// <summary>
		/// Shared with subclasses. A subclass that frees the channel clears this flag, so the
		/// release in this class is then skipped.
		/// </summary>
		protected bool m_ownsNativeObject;
		protected unsafe mootools.CChannel* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CChannel___native_vector_dtor_0(m_native));
				Module1.CChannel___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Cleared after freeing so that a second Dispose is a no-op.
				m_ownsNativeObject = false;
			}
		} // CChannel::__dispose()

		// The class constructor
		internal unsafe CChannel(mootools.CChannel* p_channel, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_channel;
		} // CChannel::CChannel(CChannel* p_channel, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.CChannel* getNativeChannel()
		{
			return m_native;
		} // CChannel::getNativeChannel()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // CChannel::~CChannel()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // CChannel::Dispose()
	} // CChannel
} // DalnoRo.Framework.Mootools
