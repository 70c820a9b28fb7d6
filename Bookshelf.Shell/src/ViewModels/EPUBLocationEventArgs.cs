/*
 * Event data naming a book location by its CFI string, fixed at construction.
 */
using System;

namespace Bookshelf.Shell.ViewModels
{
	public class EPUBLocationEventArgs : EventArgs
	{
		public EPUBLocationEventArgs(string cfi)
		{
			CFI = cfi;
		}
		public string CFI { get; private set; }
	}
}
