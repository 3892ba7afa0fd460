namespace DranoBex.Runtime.Type.Enum
{ 
    /// <summary>
    /// Boolean Operator
    /// </summary>
    public enum BooleanOperators
    {
        /// <summary>
        /// AND
        /// </summary>
        AND,
        /// <summary>
        /// OR
        /// </summary>
        OR,
        /// <summary>
        /// NOT
        /// </summary>
        NOT,
        /// <summary>
        /// XOR
        /// </summary>
        XOR,
        /// <summary>
        /// NAND
        /// </summary>
        NAND,
        /// <summary>
        /// NOR
        /// </summary>
        NOR,
        /// <summary>
        /// XNOR
        /// </summary>
        XNOR,
        /// <summary>
        /// Implication
        /// </summary>
        Implication,
        /// <summary>
        /// Equivalence
        /// </summary>
        Equicalence,
    }
}
