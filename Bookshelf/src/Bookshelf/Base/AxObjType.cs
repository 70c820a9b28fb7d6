namespace Bookshelf.Base
{
    public enum AxObjType
    {
        eAxObjLink,
        eAxObjGraphic
    }
}
