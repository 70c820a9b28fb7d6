/*
 * Native struct with an 8-byte sequential layout. ReleaseCount passes the address 4 bytes into the
 * struct to Module1.jwo as a detail.shared_count pointer.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace boost
{
	[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
	internal struct SharedHandle
	{

		[SpecialName]
		public unsafe static void AssignFrom(SharedHandle* target, SharedHandle* source)
		{
			Module1.kun(target, source);
		}

		[SpecialName]
		public unsafe static void ReleaseCount(SharedHandle* handle)
		{
			Module1.jwo((detail.shared_count*)((byte*)handle + 4));
		}

	}

}
