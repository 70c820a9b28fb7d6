namespace Bookshelf.Shell
{
	public enum IconSize
	{
		Small,
		Large
	}
}
