/*
 * Lists document ready states in load order, with implicit values 0 through 4.
 */
using System.Runtime.CompilerServices;
using SHDocVw;
using System.Windows;

namespace Bookshelf.Shell.Browser
{
	public enum tagREADYSTATE
	{
		READYSTATE_UNINITIALIZED,
		READYSTATE_LOADING,
		READYSTATE_LOADED,
		READYSTATE_INTERACTIVE,
		READYSTATE_COMPLETE
	}
}
