/*
 * Carries one program category: its number, display name and a count, all given to the constructor
 * and read back through getters. TypeFactory fills these from the reply XML, and HeaderPanel
 * creates them with a count of 0.
 */
namespace valvotec.sl.client.Entity
{
    /// <summary>
    /// 提供现在节目的类型信息
    /// </summary>
    public class TypeInfo
    {
        public TypeInfo(int typeID, string typeName, int typeCount)
        {
            _typeCount = typeCount;
            _typeID = typeID;
            _typeName = typeName;
        }
        private int _typeID;
        /// <summary>
        /// 类型的序列号
        /// </summary>
        public int TypeID
        {
            get { return _typeID; }
        }

        private string _typeName;
        /// <summary>
        /// 类型的汉字表示
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
        }

        /// <summary>
        /// Unlike the other two values, this field is public, so code outside the class can change
        /// what TypeCount returns.
        /// </summary>
        public int _typeCount;
        /// <summary>
        /// 每种类型做多显示多少个节目
        /// </summary>
        public int TypeCount
        {
            get { return _typeCount; }
        }

    }
}
