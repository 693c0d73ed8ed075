// Loads a folder of schema definition files into a SchemaLibrary, validates the folder and prints
// the latest version of each schema.
// Usage: dotnet run --project examples/SchemaLibraryExample -- <schema folder>
using System;
using Microsoft.Xbox.CommonSchema.Library;
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Validation;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: SchemaLibraryExample <schema folder>");
    return 2;
}

var library = new SchemaLibrary();
library.AddSchemasFromFolder(args[0], true);

var validation = new SchemaValidation(Console.Out);
validation.ValidateSchemasInPath(args[0]);

foreach (var collection in library.Schemas.Values)
{
    foreach (SchemaPart schema in collection.FetchAllLatestVersions())
    {
        Console.WriteLine("Part {0,-2} {1}: {2} field(s)", schema.Part, schema.UniqueVersionedName, schema.Fields == null ? 0 : schema.Fields.Count);
    }
}

Console.WriteLine(validation.HasErrors ? "Validation found errors." : "Validation found no errors.");
return validation.HasErrors ? 1 : 0;
