/*
 * Owns one native boost.ph pointer. Reset swaps in a new pointer and frees the old one with
 * Module1.DestroyPh followed by Module1.delete. Release hands the pointer to the caller without
 * freeing it. Dispose and the finalizer both go through ReleaseNative. GetRef and the op_
 * accessors throw ObjectDisposedException on a null pointer, while Get returns it unchecked.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class PhHandle : IDisposable
	{
	unsafe public PhHandle(boost.ph* ptr ) { fPtr = ptr;  }
	unsafe public static boost.ph* op_PointerDereference(PhHandle inst)
	{  
		return inst.GetRef();
	}
	unsafe public static boost.ph* op_MemberSelection(PhHandle inst)
	{					
		boost.ph* ret = inst.fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;			
	}

	unsafe public boost.ph* Get()
	{
		return fPtr;
	}

	unsafe public boost.ph* GetRef()
	{
		boost.ph* ret = fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;	
	}

    unsafe public bool HasRef()
	{
		return fPtr == null ? false : true;
	}

	unsafe public boost.ph* Release()
	{
		boost.ph* ret = fPtr;
		fPtr = null;
		return ret;
	}

	unsafe public void Reset( boost.ph* ptr )
	{		
		boost.ph* old = fPtr;
		// Resetting to the pointer already held frees nothing.
		if( ptr != old )
		{
			fPtr = ptr;						
			if ( old != null )
			{
				Module1.DestroyPh( old );
				Module1.delete( old );							
			}			
		}
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~PhHandle()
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

	unsafe private boost.ph* fPtr;
  }
}
