/*
 * Flag values for kinds of implicit use, which can be combined bitwise.
 */
using System;

namespace Core.Utility.Properties
{
    /// <summary>
    ///     Indicates the type flag
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,

        /// <summary>
        /// This equals 7, combining access, assign and fixed-signature instantiation, and leaves
        /// out the kind with value 8.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature
    }
}
