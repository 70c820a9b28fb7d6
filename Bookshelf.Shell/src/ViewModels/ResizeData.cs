/*
 * Holds a CFI and a size, and reports a change when either dimension moves by more than 0.01.
 */
using System;

namespace Bookshelf.Shell.ViewModels
{
	struct ResizeData
	{
		public string CFI;
		public double Width;
		public double Height;

		public bool HasSizeChanged(double width, double height)
		{
			if (Math.Abs(width - this.Width) > 0.01 || Math.Abs(height - this.Height) > 0.01) { return true; }
			return false;
		}
	}
}
