/*
 * Owns one native boost.pk pointer, starting empty. Release hands the pointer out unfreed, GetRef
 * throws ObjectDisposedException when it is null, and Dispose or the finalizer call ReleaseNative.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class PkHandle : IDisposable
	{
	unsafe public PkHandle() { fPtr = null;  }
	unsafe public static boost.pk* op_PointerDereference(PkHandle inst)
	{  
		return inst.GetRef();
	}
	unsafe public boost.pk* GetRef()
	{
		boost.pk* ret = fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;	
	}

	unsafe public boost.pk* Release()
	{
		boost.pk* ret = fPtr;
		fPtr = null;
		return ret;
	}

	unsafe public void Reset(boost.pk* ptr)
	{		
		boost.pk* old = fPtr;
		if (ptr != old)
		{
			fPtr = ptr;
			if (old != null)
			{
				// The shared_count at byte offset 4 inside the old object is released before the
				// object itself is deleted.
				Module1.ReleaseSharedCount( (boost.detail.shared_count*)((byte*)old + 4) );
				Module1.delete( old );							
			}			
		}
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~PkHandle()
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

	unsafe private boost.pk* fPtr;
  }
}
