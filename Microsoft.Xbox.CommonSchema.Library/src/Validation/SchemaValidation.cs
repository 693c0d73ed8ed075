/*
 * Validates the common schema XML files under a folder, sending each problem through one
 * ValidationContext per file and rolling the outcome into HasErrors. ValidateSchemasInPath
 * deserializes each file and runs ValidateSchema on every schema part. ValidateSchema checks the
 * file name and folder against the part kind, then runs the static ValidateSchemaValues and
 * ValidateFields, and records field names. The instance keeps state across files: Ac and As field
 * names, each Part B field name with the contexts that declared it, and Part B unique versioned
 * names with their file. Only after every file is read does ValidatePartBDuplicateFieldNames
 * compare Part B names with Ac and As, so file order does not hide those clashes.
 */
namespace Microsoft.Xbox.CommonSchema.Library.Validation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Xbox.CommonSchema.Library.Definition;
    using Microsoft.Xbox.CommonSchema.Library.Manifest;

    /// <summary>
    /// Schema Validation
    /// </summary>
    public class SchemaValidation
    {
        /// <summary>
        /// Schemas to ignore duplicate fields
        /// </summary>
        private static readonly List<string> DefaultSchemasToIgnoreDuplicateFields = new List<string>()
        {
            "Ac-1",
            "Ac-2",
            "Ac-3",
            "Ac-4",
            "Ac-6",
            "Ac-7",
            "Ac-65536",
            "Ac-65537",
            "Ac-65538",
            "Ac-65539",
            "As-1",
            "As-2",
            "As-3",
            "As-4",
            "As-5",
            "As-6",
            "MXAZACHK-1"
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaValidation"/> class
        /// </summary>
        /// <param name="errorWriter">error writer</param>
        public SchemaValidation(TextWriter errorWriter)
        {
            // These four collections build up across every file read by ValidateSchemasInPath and
            // are not reset in the shown code, so a second call on the same instance is checked
            // against names from the first.
            this.PartAcFields = new HashSet<string>();
            this.PartAsFields = new HashSet<string>();
            this.PartBFields = new Dictionary<string, List<ValidationContext>>();
            this.PartBNames = new Dictionary<string, string>();

            this.ErrorWriter = errorWriter;
            // The static default list is assigned as is, not copied, so adding to
            // SchemasToIgnoreDuplicateFields through its getter changes it for every instance
            // still holding the default; assigning a new list affects only this instance.
            this.SchemasToIgnoreDuplicateFields = DefaultSchemasToIgnoreDuplicateFields;
        }

        /// <summary>
        /// Gets or sets the SchemasToIgnoreDuplicateFields collection
        /// </summary>
        public IList<string> SchemasToIgnoreDuplicateFields { get; set; }

        /// <summary>
        /// Gets a value indicating whether any errors are in the validation process
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether validate for WinRt types only
        /// </summary>
        public bool ValidateForWinRtTypesOnly { get; set; }

        /// <summary>
        /// Gets or sets part Ac fields
        /// </summary>
        private HashSet<string> PartAcFields { get; set; }

        /// <summary>
        /// Gets or sets part As fields
        /// </summary>
        private HashSet<string> PartAsFields { get; set; }

        /// <summary>
        /// Gets or sets part B fields
        /// </summary>
        private Dictionary<string, List<ValidationContext>> PartBFields { get; set; }

        /// <summary>
        /// Gets or sets part B names
        /// </summary>
        private Dictionary<string, string> PartBNames { get; set; }

        /// <summary>
        /// Gets or sets the error writer.
        /// </summary>
        private TextWriter ErrorWriter { get; set; }

        /// <summary>
        /// Validate schema definitions
        /// </summary>
        /// <param name="validationContext">validation context</param>
        /// <param name="schemaPart">schema Part</param>
        public static void ValidateSchemaValues(ValidationContext validationContext, SchemaPart schemaPart)
        {
            // A null part records no error.
            if (schemaPart == null)
            {
                return;
            }

            // Both checks report under the item name "Part": the first needs the text value to be
            // present, the second needs the parsed enum to be other than None.
            schemaPart.PartName.ValidatorFor(validationContext, "Part")
                               .Required();
            schemaPart.Part.ValidatorFor(validationContext, "Part")
                               .ShouldNotBe(SchemaPartEnum.None);

            // Only B and C get extra checks here; Ac and As parts stop after the two checks above.
            switch (schemaPart.Part)
            {
                case SchemaPartEnum.B:
                    // ValidateSchema also requires the abbreviation to equal the file name prefix,
                    // so B file names carry an upper-case alphanumeric prefix such as "SE".
                    schemaPart.Abbreviation.ValidatorFor(validationContext, "Abbreviation")
                                           .Required()
                                           .IsAlphaNumeric()
                                           .AllUpperCase();
                    break;
                case SchemaPartEnum.C:
                    // Provider is also compared with the file name prefix in ValidateSchema, so C
                    // file names start with the provider.
                    schemaPart.Provider.ValidatorFor(validationContext, "Provider")
                                       .Required()
                                       .IsAlphaNumericUnderscore();
                    schemaPart.ShortName.ValidatorFor(validationContext, "ShortName")
                                        .Required()
                                        .IsAlphaNumericUnderscore();
                    break;
            }
        }

        /// <summary>
        /// Validate fields
        /// </summary>
        /// <param name="validationContext">context for error message.</param>
        /// <param name="fields">fields to validate</param>
        /// <param name="winRtTypeOnly">flag to indicate whether to validate for winRT types only</param>
        public static void ValidateFields(ValidationContext validationContext, IEnumerable<SchemaField> fields, bool winRtTypeOnly)
        {
            // Null fields return before the context check, so a null context with null fields does
            // not throw.
            if (fields == null)
            {
                return;
            }

            if (validationContext == null)
            {
                throw new ArgumentNullException("validationContext");
            }

            // Duplicates are tracked only within this call, so only repeats inside one schema part
            // are caught here; clashes between parts use the instance collections instead.
            HashSet<string> fieldNames = new HashSet<string>();
            foreach (SchemaField field in fields)
            {
                // Validate field definitions: types and names
                field.Name.ValidatorFor(validationContext, "Field.Name")
                          .Required()
                          .IsAlphaNumericUnderscore();

                field.FieldType.ValidatorFor(validationContext, "Field.Type")
                                .Required()
                                .StartsWithUpperCase();

                // Only ArgumentException is turned into an "Invalid field type" error; any other
                // exception type escapes to the caller.
                try
                {
                    FieldType fieldType = field.FetchFieldType();
                    // The WinRT check runs only when a type was resolved and the flag is set.
                    if (winRtTypeOnly && !fieldType.IsWinRtCompatible)
                    {
                        validationContext.ValidationError(
                            "Field type {0} for field {1} must be compatible with WinRT types", 
                            field.FieldType, 
                            field.Name);
                    }
                }
                catch (ArgumentException)
                {
                    validationContext.ValidationError(
                        "Invalid field type {0} for field {1}", 
                        field.FieldType,
                        field.Name);
                }

                // The default string comparer is case-sensitive, so "Id" and "id" both pass. With
                // fields Id, Name, Id, Id, the third and fourth each report an error because the
                // set still holds "Id".
                if (fieldNames.Contains(field.Name))
                {
                    validationContext.ValidationError(
                        "Field Name '{0}' is already defined in this schema", 
                        field.Name);
                }
                else
                {
                    fieldNames.Add(field.Name);
                }
            }
        }

        /// <summary>
        /// Validate schemas in path
        /// </summary>
        /// <param name="schemasPath">path to schemas</param>
        public void ValidateSchemasInPath(string schemasPath)
        {
            // A missing folder returns silently: HasErrors is unchanged and the cross-part check
            // at the end is skipped.
            if (!Directory.Exists(schemasPath))
            {
                return;
            }

            // Only files ending in .xml are read, including those in every subfolder.
            foreach (var schemaFile in Directory.GetFiles(schemasPath, "*.xml", SearchOption.AllDirectories))
            {
                // Replace removes every occurrence of schemasPath, then the leading separator is
                // trimmed. For example, with schemasPath "C:\s", the file "C:\s\PartB\SE-3.xml"
                // gives "PartB\SE-3.xml", which ValidateSchema splits into folder "PartB" and name
                // "SE-3".
                string source = schemaFile.Replace(schemasPath, string.Empty).TrimStart(Path.DirectorySeparatorChar);

                // All schema parts in one file share this context and its error list; Part B
                // fields keep a reference to it for the final cross-part pass.
                ValidationContext validationContext = new ValidationContext(this.ErrorWriter, source);
                try
                {
                    SchemaDefinitions schemaDefinitions = SchemaDefinitions.Deserialize(schemaFile);
                    if (schemaDefinitions == null)
                    {
                        // HasErrors is set here directly because continue skips the check at the
                        // end of the loop.
                        validationContext.ValidationError("No schema found");
                        this.HasErrors = true;
                        continue;
                    }

                    var schemaParts = schemaDefinitions.SchemaParts.ToList();
                    foreach (SchemaPart schemaPart in schemaParts)
                    {
                        this.ValidateSchema(validationContext, schemaPart);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from deserializing or from ValidateSchema is recorded here,
                    // and the file's remaining parts are skipped; the new error then sets
                    // HasErrors below.
                    validationContext.ValidationError("Error deserializing schema: {0}", ex);
                }

                if (validationContext.HasErrors)
                {
                    this.HasErrors = true;
                }
            }

            // This must run after the loop so that Part B names are compared against Ac and As
            // fields from every file, whatever order the files were read in.
            this.ValidatePartBDuplicateFieldNames(this.PartAcFields, this.PartAsFields, this.PartBFields);
        }

        /// <summary>
        /// Validate whether there is a Part B field that already exists in part Ac or As
        /// </summary>
        /// <param name="partAcFields">Part Ac fields</param>
        /// <param name="partAsFields">Part As fields</param>
        /// <param name="partBFields">Part B fields</param>
        private void ValidatePartBDuplicateFieldNames(
            ICollection<string> partAcFields, 
            ICollection<string> partAsFields, 
            Dictionary<string, List<ValidationContext>> partBFields)
        {
            // Each context that declared the name gets one error per clash, so a name found in
            // both Ac and As adds two errors to every such context.
            foreach (var partBFieldKeyPair in partBFields)
            {
                var partBFieldName = partBFieldKeyPair.Key;
                var validationContexts = partBFieldKeyPair.Value;
                if (partAcFields.Contains(partBFieldName))
                {
                    validationContexts.ForEach(v => v.ValidationError("Field {0} already exists in Part Ac, must use another field name.", partBFieldName));
                }

                if (partAsFields.Contains(partBFieldName))
                {
                    validationContexts.ForEach(v => v.ValidationError("Field {0} already exists in Part As, must use another field name.", partBFieldName));
                }
            }

            // This reads the instance property rather than the parameter; both are the same
            // dictionary when called from ValidateSchemasInPath. Any error on a Part B context,
            // including one from earlier checks, sets HasErrors.
            if (
                PartBFields.Values.SelectMany(v => v)
                                  .Any(vc => vc.HasErrors))
            {
                this.HasErrors = true;
            }
        }

        /// <summary>
        /// Validates the schema.
        /// </summary>
        /// <param name="validationContext">context for error message.</param>
        /// <param name="schemaPart">Schema to validate</param>
        private void ValidateSchema(ValidationContext validationContext, SchemaPart schemaPart)
        {
            // The source is the file name without the extension, and the source directory name
            string file = validationContext.Source;
            // For "PartB\SE-3.xml", fileName is "SE-3" and source is "PartB". A file directly in
            // the searched folder gives an empty source.
            string fileName = Path.GetFileNameWithoutExtension(file);
            string source = Path.GetDirectoryName(file);
            string prefix;
            string version = null;

            // A file named just ".xml" yields an empty name and stops here, before any other check
            // on this part.
            if (string.IsNullOrEmpty(fileName))
            {
                validationContext.ValidationError("File name empty");
                return;
            }

            // The file name is prefix-version; without a dash it is just a prefix
            if (fileName.Contains('-'))
            {
                // The split is at the first dash: "SE-3" gives "SE" and "3", "Ac-1-x" gives "Ac"
                // and "1-x", and "-3" gives an empty prefix.
                prefix = fileName.Substring(0, fileName.IndexOf('-'));
                version = fileName.Substring(fileName.IndexOf('-') + 1);
            }
            else
            {
                prefix = fileName;
            }

            // Part C parts skip the version rule, so their file needs no dash.
            if (schemaPart.Part != SchemaPartEnum.C)
            {
                // Other parts need both halves non-empty, so "SE.xml" or "SE-.xml" fails here.
                if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(version))
                {
                    validationContext.ValidationError("File name must be of format (Identifier-Version) E.g. As-1.xml, SE-3.xml");
                    return;
                }

                // Version must then equal the text after the dash exactly, so Version "03" in
                // "SE-3.xml" fails.
                schemaPart.Version.ValidatorFor(validationContext, "Version")
                                    .Required()
                                    .ShouldBe(version);
            }

            // Each kind ties the file name prefix and the top folder to its part. Ac and As need
            // fixed prefixes, B needs its abbreviation as the prefix, and C needs its provider.
            switch (schemaPart.Part)
            {
                case SchemaPartEnum.Ac:
                    prefix.ValidatorFor(validationContext, "File name prefix")
                           .ShouldBe("Ac");
                    source.ValidatorFor(validationContext)
                           .StartWith("PartAc", "Schema {0} should be in folder PartAc", file);
                    break;
                case SchemaPartEnum.As:
                    prefix.ValidatorFor(validationContext, "File name prefix")
                           .ShouldBe("As");
                    source.ValidatorFor(validationContext)
                            .StartWith("PartAs", "Schema {0} should be in folder PartAs", file);
                    break;
                case SchemaPartEnum.B:
                    schemaPart.Abbreviation.ValidatorFor(validationContext, "Abbreviation")
                           .ShouldBe(prefix);
                    source.ValidatorFor(validationContext)
                            .StartWith("PartB", "Schema {0} should be in folder PartB", file);
                    break;
                case SchemaPartEnum.C:
                    schemaPart.Provider.ValidatorFor(validationContext, "Provider")
                            .ShouldBe(prefix);
                    source.ValidatorFor(validationContext)
                            .StartWith("PartC", "Schema {0} should be in folder PartC", file);
                    break;
            }

            if (schemaPart.Part == SchemaPartEnum.B)
            {
                // Part B schemas need to be unique by name.
                if (this.PartBNames.ContainsKey(schemaPart.UniqueVersionedName))
                {
                    // The first file seen with a name keeps it, and each later duplicate reports
                    // that first file's relative path.
                    validationContext.ValidationError(
                        "Schema with same name '{0}' already exists in {1}", 
                        schemaPart.UniqueVersionedName,
                        this.PartBNames[schemaPart.UniqueVersionedName]);
                }
                else
                {
                    this.PartBNames.Add(schemaPart.UniqueVersionedName, file);
                }
            }

            // Value and field checks run even when the naming checks above failed, so one file can
            // gather several errors.
            ValidateSchemaValues(validationContext, schemaPart);
            if (schemaPart.Fields != null)
            {
                ValidateFields(validationContext, schemaPart.Fields, this.ValidateForWinRtTypesOnly);
                // Field names are recorded only when Fields is not null, so a part without fields
                // takes no part in the cross-part checks.
                this.AddFieldsForCheckingDuplicateFieldNames(validationContext, schemaPart);
            }
        }

        /// <summary>
        /// Add fields into collection for checking against duplicate fields in Part Ac and As 
        /// </summary>
        /// <param name="validationContext">validation context.</param>
        /// <param name="schemaPart">schema Part.</param>
        private void AddFieldsForCheckingDuplicateFieldNames(ValidationContext validationContext, SchemaPart schemaPart)
        {
            // The match is an exact comparison of UniqueVersionedName, for example "Ac-1". Listed
            // parts neither report nor record field names.
            if (this.SchemasToIgnoreDuplicateFields.Contains(schemaPart.UniqueVersionedName))
            {
                return;
            }

            // The Ac and As check runs both ways as names are recorded, so a clash is reported
            // only on whichever of the two parts is read second.
            if (schemaPart.Part == SchemaPartEnum.Ac)
            {
                foreach (SchemaField field in schemaPart.Fields)
                {
                    if (this.PartAsFields.Contains(field.Name))
                    {
                        validationContext.ValidationError("Field {0} already exists in Part As, must use another field name", field.Name);
                    }

                    this.PartAcFields.Add(field.Name);
                }
            }
            else if (schemaPart.Part == SchemaPartEnum.As)
            {
                foreach (SchemaField field in schemaPart.Fields)
                {
                    if (this.PartAcFields.Contains(field.Name))
                    {
                        validationContext.ValidationError("Field {0} already exists in Part Ac, must use another field name", field.Name);
                    }

                    this.PartAsFields.Add(field.Name);
                }
            }
            else if (schemaPart.Part == SchemaPartEnum.B)
            {
                // Part B names are not compared yet; recording each context lets the final pass
                // report in every file that used the name. Part C fields fall through every branch
                // and are not collected.
                schemaPart.Fields.ToList()
                                 .ForEach(f =>
                                              {
                                                  if (!this.PartBFields.ContainsKey(f.Name))
                                                  {
                                                      this.PartBFields.Add(f.Name, new List<ValidationContext>());
                                                  }

                                                  // A field name repeated within one part adds the
                                                  // same context twice, so a later clash reports twice
                                                  // on that file.
                                                  this.PartBFields[f.Name].Add(validationContext);
                                              });
            }
        }
    }
}
