namespace Bookshelf.Shell
{
	/// <summary>Registered by ShellModule as a single instance; nothing in the program asks it for anything.</summary>
	public class MediaProxy
	{
	}
}
