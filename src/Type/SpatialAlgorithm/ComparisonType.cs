using System;


namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// Selects whether comparisons respect letter case.
    /// </summary>
    internal enum ComparisonType
    {
        /// <summary>
        /// 区分大小写
        /// </summary>
        CaseSensitive,
        /// <summary>
        /// 忽略大小写
        /// </summary>
        CaseInsensitive
    }
}
