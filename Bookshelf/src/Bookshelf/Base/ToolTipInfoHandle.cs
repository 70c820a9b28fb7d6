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
			ToolTip_Info* e = fPtr;
			fPtr = null;
			return e;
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
			ToolTip_Info* e = inst.fPtr;
			if (e != null) {
				return e;
			}
			throw new ObjectDisposedException(string.Empty);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasRef() {
			return fPtr != null;
		}

		public unsafe void Reset(ToolTip_Info* ptr) {
			ToolTip_Info* e;
			ToolTip_Info* s = fPtr;
			if (ptr != s) {
				e = s;
				fPtr = ptr;
				if (e != null) {
					ToolTip_Info* t = e;
					Module1.jwo((shared_count*)((byte*)e + 4));
					Module1.delete(t);
				}
			}
		}

		public unsafe void Reset() {
			Reset(null);
		}
	}
}
