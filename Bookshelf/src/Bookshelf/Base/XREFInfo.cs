/*
 * Holds a cross-reference's type, string value, element ID and native element pointer.
 */
namespace Bookshelf.Base
{
    public class XREFInfo
    {
        private XREFType fXREFType;

        private string fValue;

        private int fElementID;

        private unsafe XMLElement* fElementPtr;

        public XREFType GetXREFType()
        {
            return fXREFType;
        }

        /// <summary>
        /// ID and HREF both return the same stored value, fValue.
        /// </summary>
        public string ID => fValue;

        public string HREF => fValue;

        public int ElementID => fElementID;
    }
}
