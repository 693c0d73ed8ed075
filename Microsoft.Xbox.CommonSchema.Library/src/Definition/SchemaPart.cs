/*
 * Models one schema part read from XML and derives its naming, grouping and equality from its
 * serialized values. Part maps the Part attribute to SchemaPartEnum, and UniqueName,
 * UniqueVersionedName and GroupingName all branch on that result. Equals, GetHashCode and the ==
 * and != operators compare the same serialized members, but Anonymous and HasChanged are left out.
 * ContentEquals is a looser check on field names and types only. The Validate overloads pass the
 * part and then its fields to SchemaValidation, both into one shared ValidationContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Validation;

namespace Microsoft.Xbox.CommonSchema.Library.Definition
{
    [Serializable]
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiated by XmlSerializer.")]
    public class SchemaPart : IEquatable<SchemaPart>
    {
        /// <summary>
        /// Joins UniqueName and Version: a B part with Abbreviation "X" and Version "1" gives
        /// "X-1".
        /// </summary>
        public const string NameSeparator = "-";

        [XmlAttribute]
        public string Abbreviation { get; set; }
        [XmlAttribute]
        public string Domain { get; set; }
        [XmlArray("Fields")]
        [XmlArrayItem("Field", typeof(SchemaField))]
        public Collection<SchemaField> Fields { get; set; }
        [XmlAttribute("Part")]
        public string PartName { get; set; }
        [XmlAttribute]
        public string Provider { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string Anonymous { get; set; }
        [XmlElement]
        public string Description { get; set; }

        /// <summary>
        /// Matches PartName without regard to case, so "ac" and "AC" both give Ac; null or any
        /// other text gives None.
        /// </summary>
        [XmlIgnore]
        public SchemaPartEnum Part
        {
            get
            {
                if (PartName == null)
                    return SchemaPartEnum.None;
                // ToUpperInvariant keeps the match independent of the current culture.
                switch (PartName.ToUpperInvariant())
                {
                    case "AS":
                        return SchemaPartEnum.As;
                    case "AC":
                        return SchemaPartEnum.Ac;
                    case "B":
                        return SchemaPartEnum.B;
                    case "C":
                        return SchemaPartEnum.C;
                }

                return SchemaPartEnum.None;
            }
        }

        /// <summary>
        /// As and Ac give fixed names and B gives Abbreviation; None gives null.
        /// </summary>
        [XmlIgnore]
        public string UniqueName
        {
            get
            {
                switch (Part)
                {
                    case SchemaPartEnum.As:
                        return "As";
                    case SchemaPartEnum.Ac:
                        return "Ac";
                    case SchemaPartEnum.B:
                        return Abbreviation;
                    case SchemaPartEnum.C:
                        // Provider "P" and ShortName "S" give "P.S"; String.Join renders a null
                        // element as empty.
                        return String.Join(".", new[] { Provider, ShortName });
                }

                return null;
            }
        }

        [XmlIgnore]
        public string UniqueVersionedName
        {
            // A null UniqueName becomes empty, so the result then starts with the separator.
            get { return String.Join(NameSeparator, UniqueName, Version); }
        }

        [XmlIgnore]
        public string GroupingName
        {
            get
            {
                // Only B parts group by Domain; every other kind, None included, groups by
                // Provider.
                return Part == SchemaPartEnum.B ? Domain : Provider;
            }
        }

        [XmlIgnore]
        public bool HasChanged { get; set; }

        /// <summary>
        /// object.Equals treats two nulls as equal and one null as unequal before it calls the
        /// overridden Equals.
        /// </summary>
        public static bool operator ==(SchemaPart left, SchemaPart right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SchemaPart left, SchemaPart right)
        {
            return !Equals(left, right);
        }

        public bool Equals(SchemaPart other)
        {
            // The == operator is used here, and it resolves a null argument through object.Equals
            // without calling back into this method.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Fields match element by element, in order, using SchemaField equality; a null list
            // equals only another null list.
            return string.Equals(Abbreviation, other.Abbreviation) && string.Equals(Domain, other.Domain) &&
                ((Fields == null && other.Fields == null) || (Fields != null && other.Fields != null &&
                    Fields.SequenceEqual(other.Fields)))
                && string.Equals(PartName, other.PartName) && string.Equals(Provider, other.Provider) && string.Equals(ShortName, other.ShortName)
                && string.Equals(Version, other.Version) && string.Equals(Description, other.Description);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 and xor chain wrap on overflow instead of
            // throwing.
            unchecked
            {
                var hashCode = (Abbreviation != null ? Abbreviation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Domain != null ? Domain.GetHashCode() : 0);
                // Hashes the fields in order, as Equals compares them.
                hashCode = (hashCode * 397) ^ (Fields != null ? Fields.Aggregate(0, (h, f) => (h * 397) ^ (f != null ? f.GetHashCode() : 0)) : 0);
                hashCode = (hashCode * 397) ^ (PartName != null ? PartName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Provider != null ? Provider.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ShortName != null ? ShortName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance here.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SchemaPart)obj);
        }

        /// <summary>
        /// Compares only each field's Name and FieldType, position by position, and ignores every
        /// other member; a null element in either list throws.
        /// </summary>
        public bool ContentEquals(SchemaPart other)
        {
            if (other == null) return false;
            if (Fields == null || other.Fields == null) return Fields == other.Fields;
            if (Fields.Count != other.Fields.Count) return false;
            for (var index = 0; index < Fields.Count; index++)
                if (Fields[index].Name != other.Fields[index].Name || Fields[index].FieldType != other.Fields[index].FieldType)
                    return false;
            return true;
        }

        public ValidationContext Validate()
        {
            // Defaults to allowing only WinRT types.
            return Validate(true);
        }

        public ValidationContext Validate(bool winRtTypesOnly)
        {
            var context = new ValidationContext();
            return Validate(context, winRtTypesOnly);
        }

        public ValidationContext Validate(ValidationContext context, bool winRtTypesOnly)
        {
            // Checks the part's own values first and then its fields, adding both to the same
            // context, so a caller can collect results from several parts in one context.
            SchemaValidation.ValidateSchemaValues(context, this);
            SchemaValidation.ValidateFields(context, Fields, winRtTypesOnly);
            return context;
        }
    }
}
