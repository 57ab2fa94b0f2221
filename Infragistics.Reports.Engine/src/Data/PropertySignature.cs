/*
 * Identifies a property by name and type, so two signatures are equal when both match. Hashing and
 * equality use the same fields.
 */
using System;

namespace Infragistics.Reports.Engine.Data
{
    internal class PropertySignature
    {
        internal string Name { get; set; }
        internal Type Type { get; set; }

        public override int GetHashCode()
        {
            // A null Type, or one with no full name, hashes by Name alone. This still agrees with
            // equality, since equal types share a full name.
            if (this.Type == null || this.Type.FullName == null)
                return this.Name.GetHashCode();

            return this.Name.GetHashCode() ^ this.Type.FullName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as PropertySignature;
            return other != null && Equals(other);
        }

        public override string ToString()
        {
            return this.Name + ": " + this.Type.FullName;
        }

        internal bool Equals(PropertySignature other)
        {
            return this.Name == other.Name && this.Type == other.Type;
        }
    }
}
