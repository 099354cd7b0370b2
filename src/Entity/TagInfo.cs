/*
 * Holds one tag as a read-only value. The parameterized constructor sets type ID, dimension, name
 * and count, while the parameterless constructor leaves them at 0 and null.
 */
namespace valvotec.sl.client.Entity
{
    public class TagInfo
    {
        int _typeID;
        string _dimension;
        string _tagName;
        int _tagCount;

        public TagInfo()
        {
        }

         public TagInfo(int typeID, string dimension, string tagName, int tagCount)
        {
             this._typeID = typeID;
             this._dimension = dimension;
             this._tagName = tagName;
             this._tagCount = tagCount;
        }

         public int TypeID { get { return this._typeID; } }
         public string Dimension { get { return this._dimension; } }
         public string TagName { get { return this._tagName; } }
         public int TagCount { get { return this._tagCount; } }
    }
}
