/*
 * Declares internal attribute types: an empty EmbeddedAttribute, an empty IsReadOnlyAttribute, and
 * RefSafetyRulesAttribute, which may appear once per module and stores an integer Version.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) { Version = version; }
    }

    internal sealed class IsReadOnlyAttribute : Attribute { }
}
