/*
 * An internal sealed marker attribute with two public flags, AllMembers and Conditional; it holds
 * data only and has no behaviour of its own.
 */
using System;

namespace RefitInternalGenerated 
{ 
    /// <summary>
    /// The target list leaves out assemblies, modules, parameters and return values, so applying
    /// the attribute to any of those fails to compile.
    /// </summary>
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : System.Attribute
    {
        
        //
        // Summary:
        //     Whether to preserve all members.
        public bool AllMembers;
        //
        // Summary:
        //     Whether to preserve the conditional.
        public bool Conditional;
    }
}
