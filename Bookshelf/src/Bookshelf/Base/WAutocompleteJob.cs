namespace Bookshelf.Base
{
    public class WAutocompleteJob
    {
    }
}
