using System;

namespace Core.Utility.Properties
{
    /// <summary>
    ///     Specify what is considered to be used implicitly.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used.</summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered used.</summary>
        WithMembers = Itself | Members,

        /// <summary>
        ///     It is equivalent to <see cref="ImplicitUseTargetFlags.Itself"/>.
        /// </summary>
        Default = Itself
    }
}
