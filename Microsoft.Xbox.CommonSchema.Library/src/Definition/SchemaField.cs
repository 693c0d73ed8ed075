using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Manifest;

namespace Microsoft.Xbox.CommonSchema.Library.Definition
{
    /// <summary>
    /// Value-equal field: Name, FieldType and Description are compared ordinally, and the hash uses
    /// the same three fields.
    /// </summary>
    [Serializable]
    [XmlRoot("Field")]
    public class SchemaField : IEquatable<SchemaField>
    {
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the field type of the field.
        /// </summary>
        [XmlAttribute("Type")]
        public string FieldType { get; set; }

        /// <summary>
        /// Gets or sets the description of the field.
        /// </summary>
        [XmlElement]
        public string Description { get; set; }

        /// <summary>
        /// Equality operator implementation for comparing two SchemaFields.
        /// </summary>
        /// <param name="left">Left side object.</param>
        /// <param name="right">Right side object.</param>
        /// <returns>True if left side is equal to right side, else false.</returns>
        public static bool operator ==(SchemaField left, SchemaField right)
        {
            // object.Equals handles null on either side before calling the virtual Equals, so the
            // operator never recurses.
            return object.Equals(left, right);
        }

        /// <summary>
        /// Inequality operator implementation for comparing two SchemaFields.
        /// </summary>
        /// <param name="left">Left side object.</param>
        /// <param name="right">Right side object.</param>
        /// <returns>True if left side is not equal to right side, else false.</returns>
        public static bool operator !=(SchemaField left, SchemaField right)
        {
            return !object.Equals(left, right);
        }

        /// <inheritdoc />
        public bool Equals(SchemaField other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.Name, other.Name) 
                && string.Equals(this.FieldType, other.FieldType) 
                && string.Equals(this.Description, other.Description);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            int hashCode = this.Name != null ? this.Name.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (this.FieldType != null ? this.FieldType.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.Description != null ? this.Description.GetHashCode() : 0);
            return hashCode;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so subclasses never compare equal to a base
            // instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((SchemaField)obj);
        }

        /// <summary>
        /// This method return a field type based on the FieldType string used in the schema.
        /// </summary>
        /// <returns>FieldType object.</returns>
        public FieldType FetchFieldType()
        {
            // The match is ordinal on EtxName. Duplicate EtxName entries in AllTypes would make
            // SingleOrDefault throw InvalidOperationException rather than ArgumentException.
            FieldType result = Manifest.FieldType.AllTypes.SingleOrDefault(type => type.EtxName == this.FieldType);
            if (result == null)
            {
                throw new ArgumentException("Invalid field type");
            }
            return result;
        }

        /// <summary>
        /// Gets the prototype of this field.
        /// </summary>
        /// <returns></returns>
        public string FetchPrototype()
        {
            // Throws ArgumentException for an unknown type string before any prototype is built.
            return this.FetchFieldType().GetPrototype(this.Name);
        }
    }
}
