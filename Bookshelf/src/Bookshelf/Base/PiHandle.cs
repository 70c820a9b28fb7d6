/*
 * Owns one native boost.pi pointer and may start empty. Reset installs a new pointer and frees the
 * old one with Module1.ReleasePiCount and then Module1.delete. Release gives up ownership without
 * freeing. GetRef and the op_ accessors throw ObjectDisposedException when the pointer is null,
 * and HasRef checks for that state first. Disposal runs through ReleaseNative.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class PiHandle : IDisposable
	{
	unsafe public PiHandle(boost.pi* ptr ) { fPtr = ptr;  }
	unsafe public PiHandle() { fPtr = null;  }
	unsafe public static boost.pi* op_PointerDereference(PiHandle inst)
	{  
		return inst.GetRef();
	}
	unsafe public static boost.pi* op_MemberSelection(PiHandle inst)
	{					
		boost.pi* ret = inst.fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;			
	}

	unsafe public boost.pi* GetRef()
	{
		boost.pi* ret = fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;	
	}

	unsafe public boost.pi* Release()
	{
		boost.pi* ret = fPtr;
		fPtr = null;
		return ret;
	}

    unsafe public bool HasRef()
	{
		return fPtr == null ? false : true;
	}

	unsafe public void Reset( boost.pi* ptr )
	{		
		boost.pi* old = fPtr;
		// Passing the pointer already held leaves it untouched.
		if( ptr != old )
		{
			fPtr = ptr;						
			if ( old != null )
			{
				Module1.ReleasePiCount( old );
				Module1.delete( old );							
			}			
		}
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~PiHandle()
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

	unsafe private boost.pi* fPtr;
  }
}
