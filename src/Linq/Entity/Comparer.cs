namespace Branebex.Common.Linq.Entity
{
    /// <summary>
    /// 逻辑比较类型   
    /// </summary>
    public enum Comparer
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal = 0,
        /// <summary>
        /// 大于
        /// </summary>
        GreaterThan = 1,
        /// <summary>
        /// 小于
        /// </summary>
        LessThan = 2,
        /// <summary>
        /// 大于等于
        /// </summary>
        GreaterThanOrEqual = 3,

        /// <summary>
        /// 小于等于 
        /// </summary>
        LessThanOrEqual = 4,
        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual = 5,
        /// <summary>
        /// 不等于
        /// </summary>
        NotEqualEx1 = 6,

        /// <summary>
        /// 以什么开始
        /// </summary>
        Left = 7,

        /// <summary>
        /// 包含
        /// </summary>
        Contains = 8,
        /// <summary>
        /// 以什么结尾
        /// </summary>
        Right = 9
    }
}
