using System;

namespace zallaLia.Mobile.Core.Annotations
{
    /// <summary>
    /// Should be used on attributes and causes ReSharper to not mark symbols marked with such attributes as unused
    /// (as well as by other usage inspections)
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines bits 0x1, 0x2 and 0x4, which is 7. It leaves out the
        /// non-fixed-constructor instantiation flag.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 0x1,

        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 0x2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 0x4,

        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 0x8
    }
}
