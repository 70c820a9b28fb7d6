using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using dorrezo;

namespace Bookshelf.Base {

	internal partial class HighlightHandle : IDisposable {
		private unsafe Highlight* fPtr;

		[SpecialName]
		public static unsafe Highlight* op_PointerDereference(HighlightHandle inst) {
			return inst.GetRef();
		}

		public unsafe Highlight* GetRef() {
			Highlight* result = fPtr;
			if (result != null) {
				return result;
			}
			throw new ObjectDisposedException(string.Empty);
		}

		public unsafe Highlight* Release() {
			Highlight* result = fPtr;
			fPtr = null;
			return result;
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				DeleteTarget();
				return;
			}
			DeleteTarget();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe HighlightHandle(Highlight* ptr) {
			fPtr = ptr;
		}

		[SpecialName]
		public static unsafe Highlight* op_MemberSelection(HighlightHandle inst) {
			Highlight* result = inst.fPtr;
			if (result != null) {
				return result;
			}
			throw new ObjectDisposedException(string.Empty);
		}

		public unsafe Highlight* Get() {
			return fPtr;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasRef() {
			return fPtr != null;
		}

		public unsafe void Reset() {
			Reset(null);
		}
	}
}
