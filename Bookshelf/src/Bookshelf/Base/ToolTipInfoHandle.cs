using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using boost.detail;
using dorrezo;

namespace Bookshelf.Base {

	internal partial class ToolTipInfoHandle : IDisposable {
		private unsafe ToolTip_Info* fPtr;

		public unsafe ToolTip_Info* Release() {
			ToolTip_Info* result = fPtr;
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

		public unsafe ToolTipInfoHandle(ToolTip_Info* ptr) {
			fPtr = ptr;
		}

		[SpecialName]
		public static unsafe ToolTip_Info* op_MemberSelection(ToolTipInfoHandle inst) {
			ToolTip_Info* result = inst.fPtr;
			if (result != null) {
				return result;
			}
			throw new ObjectDisposedException(string.Empty);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasRef() {
			return fPtr != null;
		}

		public unsafe void Reset(ToolTip_Info* ptr) {
			ToolTip_Info* old = fPtr;
			if (ptr != old) {
				fPtr = ptr;
				if (old != null) {
					Module1.jwo((shared_count*)((byte*)old + 4));
					Module1.delete(old);
				}
			}
		}

		public unsafe void Reset() {
			Reset(null);
		}
	}
}
