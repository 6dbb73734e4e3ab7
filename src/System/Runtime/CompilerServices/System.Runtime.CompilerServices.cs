using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates that a C# compiler-generated entity references types that are tagged with nullable reference type attributes.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, Inherited = false, AllowMultiple = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type position, in order. A single-element array applies the same flag to
        /// every position.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class with a single byte value.
        /// </summary>
        public NullableAttribute(byte a) { this.NullableFlags = new byte[] { a }; }
        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class with a byte[] value.
        /// </summary>
        public NullableAttribute(byte[] value) { this.NullableFlags = value; }
    }

    /// <summary>Indicates that a C# compiler-generated type uses C# 8.0 nullable reference type semantics.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// The default nullability flag for members inside the marked scope, used unless a member
        /// carries its own NullableAttribute.
        /// </summary>
        public readonly byte Flag;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableContextAttribute"/> class with a single flag value.
        /// </summary>
        public NullableContextAttribute(byte flag) { this.Flag = flag; }
    }
}
