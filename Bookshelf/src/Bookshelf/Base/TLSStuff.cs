/*
 * Forwards thread-exit and process-exit notifications to native routines, defines an exception
 * with a fixed message, and provides small disposable wrappers that tie unmanaged memory to .NET
 * disposal. marshal_context keeps a list of objects and, when disposed, disposes each one that
 * implements IDisposable. NativeWideString copies a managed string into unmanaged UTF-16 memory
 * and returns the pointer through its first argument. It releases that memory with
 * Marshal.FreeHGlobal when it is disposed or finalized. NativePointerHolder passes its stored
 * pointer to Module1.freeImpl on disposal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using msclr.interop;

namespace Bookshelf.Base
{
	public class ThreadSpecificStorage
	{
		public static void ThreadExit()
		{
			Module1.NativeThreadExit();
		}

		public static void ProcessExit()
		{
			Module1.NativeProcessExit();
		}
	}

	public class UnmanagedException : System.Exception
	{
		public UnmanagedException() : base("Unknown Exception")
		{
		}
	}
}
namespace msclr.interop
{
	internal class context_node_base
	{
		public context_node_base()
		{
		}

		public static bool _Needs_Context = true;
	}

	internal class marshal_context : IDisposable
	{
		private void OnDispose()
		{
			// Items are disposed in list order, head to tail; entries that are not IDisposable are
			// skipped, and an empty list does nothing.
			System.Collections.Generic.LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IDisposable disposable = enumerator.Current as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				while (enumerator.MoveNext());
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.OnDispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();
	}

	internal class NativePointerHolder : context_node_base, IDisposable
	{
		private unsafe void OnDispose()
		{
			Module1.freeImpl(this._ptr);
		}

		private unsafe void OnFinalize()
		{
			Module1.freeImpl(this._ptr);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Module1.freeImpl(this._ptr);
			}
			else
			{
				this.OnFinalize();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private unsafe sbyte* _ptr;
	}

	internal class NativeWideString : context_node_base, IDisposable
	{
		/// <summary>
		/// The pointer written to *_to_object is valid only while this object lives, because
		/// disposing it frees the memory that pointer refers to.
		/// </summary>
		public unsafe NativeWideString(char** _to_object, string _from_object)
		{
			this._ip = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)this._ip.ToPointer();
		}

		private void OnDispose()
		{
			this.OnFinalize();
		}

		private void OnFinalize()
		{
			// StringToHGlobalUni returns IntPtr.Zero for a null string, so a null _from_object
			// leaves nothing to free and this check skips FreeHGlobal.
			if (this._ip != System.IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(this._ip);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.OnFinalize();
			}
			else
			{
				this.OnFinalize();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private System.IntPtr _ip;
	}
}
