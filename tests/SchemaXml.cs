/*
 * Builds inputs for the schema tests. It produces XML text for SchemaPart elements, wrapped in an
 * Instrumentation root in the library's namespace. It also produces SchemaPart objects with the
 * abbreviation SE, fresh temporary folders, and files written into nested paths inside them.
 */
using Microsoft.Xbox.CommonSchema.Library.Definition;

namespace Tests;

/// <summary>Builds small schema definition documents for the tests.</summary>
internal static class SchemaXml
{
    /// <summary>A SchemaPart element; each field is "Name:Type".</summary>
    public static string Part(string attributes, params string[] fields) =>
        $"<SchemaPart {attributes}><Fields>" +
        string.Concat(fields.Select(f => $"<Field Name=\"{f.Split(':')[0]}\" Type=\"{f.Split(':')[1]}\" />")) +
        "</Fields></SchemaPart>";

    /// <summary>A schema part object; each field is "Name:Type".</summary>
    public static SchemaPart Schema(string part, string version, params string[] fields) => new SchemaPart
    {
        PartName = part,
        Version = version,
        Abbreviation = "SE",
        Fields = new(fields.Select(f => new SchemaField { Name = f.Split(':')[0], FieldType = f.Split(':')[1] }).ToList()),
    };

    /// <summary>
    /// Wraps the given parts in one root element carrying SchemaDefinitions.XmlNamespace.
    /// </summary>
    public static string Document(params string[] parts) =>
        $"<Instrumentation xmlns=\"{SchemaDefinitions.XmlNamespace}\">{string.Concat(parts)}</Instrumentation>";

    public static string TempFolder()
    {
        // A GUID in the name gives every call its own empty folder, so tests never see each
        // other's files.
        string folder = Path.Combine(Path.GetTempPath(), "schema-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Write(string folder, string relativePath, string content)
    {
        string path = Path.Combine(folder, relativePath);
        // Creates any subfolders named in the relative path, such as PartB, before the file is
        // written.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }
}
