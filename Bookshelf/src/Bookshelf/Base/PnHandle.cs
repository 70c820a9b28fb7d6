/*
 * Owns one native boost.pn pointer, starting empty. Reset frees the previous pointer with
 * Module1.ReleasePnCount and Module1.delete, but only when the new pointer differs. Release
 * transfers the pointer to the caller unfreed. GetRef and op_MemberSelection throw
 * ObjectDisposedException once the pointer is null, and HasRef lets callers test for that first.
 * Disposal runs through ReleaseNative.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class PnHandle : IDisposable
	{
	unsafe public PnHandle() { fPtr = null;  }
	unsafe public static boost.pn* op_MemberSelection(PnHandle inst)
	{					
		boost.pn* ret = inst.fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;			
	}

	unsafe public static boost.pn* op_PointerDereference(PnHandle inst)
	{  
		return inst.GetRef();
	}

	unsafe public boost.pn* GetRef()
	{
		boost.pn* ret = fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;	
	}

	unsafe public boost.pn* Release()
	{
		boost.pn* ret = fPtr;
		fPtr = null;
		return ret;
	}

    unsafe public bool HasRef()
	{
		return fPtr == null ? false : true;
	}

	unsafe public void Reset( boost.pn* ptr )
	{		
		boost.pn* old = fPtr;
		if( ptr != old )
		{
			fPtr = ptr;						
			if ( old != null )
			{
				Module1.ReleasePnCount( old );
				Module1.delete( old );							
			}			
		}
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~PnHandle()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		ReleaseNative();
	}

	unsafe private boost.pn* fPtr;
  }
}
