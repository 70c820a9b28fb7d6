/*
 * Owns one native boost.pm pointer, starting empty. Reset frees the previous pointer with
 * Module1.ReleaseSharedCountPm and Module1.delete, but only when the new pointer differs. Release
 * returns the pointer without freeing it. GetRef throws ObjectDisposedException on null, and
 * disposal goes through ReleaseNative.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class PmHandle : IDisposable
	{
	unsafe public PmHandle() { fPtr = null;  }
	unsafe public static boost.pm* op_PointerDereference(PmHandle inst)
	{  
		return inst.GetRef();
	}

	unsafe public boost.pm* GetRef()
	{
		boost.pm* ret = fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;	
	}

	unsafe public boost.pm* Release()
	{
		boost.pm* ret = fPtr;
		fPtr = null;
		return ret;
	}

	unsafe public void Reset( boost.pm* ptr )
	{		
		boost.pm* old = fPtr;
		if( ptr != old )
		{
			fPtr = ptr;						
			if ( old != null )
			{
				Module1.ReleaseSharedCountPm( old );
				Module1.delete( old );							
			}			
		}
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~PmHandle()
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

	unsafe private boost.pm* fPtr;
  }
}
