/*
 * Owns one native HighlightToRTF pointer. Member access throws once the pointer is null, Release
 * hands the pointer back without freeing it, and Reset frees the old pointer before storing a new
 * one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Bookshelf {
namespace Base {

	internal unsafe partial class HighlightRtfHandle : IDisposable
	{
		private vst.HighlightToRTF* fPtr ;

		public HighlightRtfHandle( vst.HighlightToRTF* ptr )
		{
			fPtr = ptr ;
		}

		private void ReleaseResources()
		{
			ReleaseNative();
		}

		[SpecialName]
		public static vst.HighlightToRTF* op_MemberSelection( HighlightRtfHandle inst )
		{
			vst.HighlightToRTF* result = inst.fPtr;
			// A null pointer means the handle was released or reset, so access fails as disposed
			// instead of dereferencing null.
			if ( result == null ) throw new ObjectDisposedException( string.Empty );
			return result;
		}

		public vst.HighlightToRTF* Release()
		{
			vst.HighlightToRTF* released = fPtr;
			fPtr = null;
			return released;
		}

		public void Reset( vst.HighlightToRTF* newptr )
		{
			// Passing the pointer already held does nothing; without this check, the pointer would
			// be freed while still stored.
			if ( newptr != fPtr )
			{
				vst.HighlightToRTF* oldptr = fPtr;
				fPtr = newptr;
				if ( oldptr != null )
				{
					Module1.kgj( oldptr );
					Module1.delete( oldptr );
				}
			}
		}

		public void Reset()
		{
			this.Reset( null );
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose( bool disposing )
		{
			ReleaseNative();
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}

}
}
