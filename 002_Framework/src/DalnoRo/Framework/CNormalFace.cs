/*
 * Views a native normal face through the CFace base, casting its pointer up on construction and
 * back down in getNativeCNormalFace. All freeing is left to CFace, since this class's own
 * __dispose does nothing.
 */
#pragma warning disable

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
	// The class CNormalFace
	public class CNormalFace : CFace
	{
		private void __dispose()
		{
		} // CNormalFace::__dispose()

		// The class constructor
		internal unsafe CNormalFace(mootools.CNormalFace* p_face, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base((mootools.CFace*) ( p_face), p_ownsNativeObject)
		{
		} // CNormalFace::CNormalFace(CNormalFace* p_face, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.CNormalFace* getNativeCNormalFace()
		{
			return (mootools.CNormalFace*) ( m_native);
		} // CNormalFace::getNativeCNormalFace()

		// The class destructor
		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			// With false only the base is told, and it frees nothing in that case.
			if (disposing)
			{
				try
				{
					__dispose();
				}
				finally
				{
					// Placing this in finally makes the base release run even if __dispose throws,
					// so an owned face is still freed.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		} // CNormalFace::~CNormalFace()
	} // CNormalFace
} // DalnoRo.Framework.Mootools
