/*
 * Holds a native pointer to the picture book's SearchResults. op_MemberSelection throws
 * ObjectDisposedException when the pointer is null, whereas Get returns it unchecked. Release
 * hands ownership to the caller and leaves the handle empty, Reset() clears it by calling
 * Reset(null), and Dispose or the finalizer run ReleaseNative.
 */
using System;

namespace Bookshelf.Base
{
	internal partial class SearchResultsHandle : IDisposable
	{
	unsafe public SearchResultsHandle(dorrezo.VBKPictureBook.SearchResults* ptr ) { fPtr = ptr;  }
	
	unsafe public static dorrezo.VBKPictureBook.SearchResults* op_MemberSelection(SearchResultsHandle inst)
	{					
		dorrezo.VBKPictureBook.SearchResults* ret = inst.fPtr;
		if ( ret == null ) { throw new System.ObjectDisposedException(string.Empty); }
		return ret;			
	}

	unsafe public dorrezo.VBKPictureBook.SearchResults* Get()
	{
		return fPtr;
	}

	unsafe public dorrezo.VBKPictureBook.SearchResults* Release()
	{
		dorrezo.VBKPictureBook.SearchResults* ret = fPtr;
		fPtr = null;
		return ret;
	}

    unsafe public bool HasRef()
	{
		return fPtr == null ? false : true;
	}

	unsafe public void Reset()
	{		
		Reset(null);		
	}

	~SearchResultsHandle()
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

	unsafe private dorrezo.VBKPictureBook.SearchResults* fPtr;
  }
}
