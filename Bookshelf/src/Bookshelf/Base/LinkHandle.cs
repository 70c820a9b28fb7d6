using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using dorrezo;

namespace Bookshelf.Base {
	internal partial class LinkHandle : IDisposable {
		private unsafe VSTILink* fPtr;

		public unsafe VSTILink* Release() {
			VSTILink* result = fPtr;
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

		public unsafe LinkHandle() {
			fPtr = null;
		}

		[SpecialName]
		public static unsafe VSTILink* op_MemberSelection(LinkHandle inst) {
			VSTILink* result = inst.fPtr;
			if (result != null) {
				return result;
			}
			throw new ObjectDisposedException(string.Empty);
		}

		public unsafe void Reset() {
			Reset(null);
		}
	}
}
