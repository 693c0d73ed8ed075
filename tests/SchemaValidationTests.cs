/*
 * Tests schema validation at two levels. SchemaPart.Validate checks single parts: field types,
 * WinRT compatibility, duplicate field names and the case of the abbreviation.
 * SchemaValidation.ValidateSchemasInPath checks a folder tree. It writes its errors one per line
 * to the given TextWriter, each prefixed with the relative file path and CSL0000, and it sets
 * HasErrors.
 */
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Validation;
using Xunit;
using static Tests.SchemaXml;

namespace Tests;

public class SchemaValidationTests
{
    [Fact]
    public void PartValidateReportsFieldAndAbbreviationRules()
    {
        Assert.False(Schema("B", "1", "A:Int32", "B:GUID").Validate().HasErrors);

        // A type name the library does not know is reported together with the field's name.
        Assert.Contains("Invalid field type Number for field A", Schema("B", "1", "A:Number").Validate().ErrorMessages);
        // Validate(true) demands WinRT-compatible types, which Int8 is not. With false, the same
        // part passes.
        Assert.Contains("Field type Int8 for field A must be compatible with WinRT types", Schema("B", "1", "A:Int8").Validate(true).ErrorMessages);
        Assert.False(Schema("B", "1", "A:Int8").Validate(false).HasErrors);
        // Two fields clash on their names even when their types differ.
        Assert.Contains("Field Name 'A' is already defined in this schema", Schema("B", "1", "A:Int32", "A:UInt32").Validate().ErrorMessages);
        SchemaPart lowerCase = Schema("B", "1", "A:Int32");
        lowerCase.Abbreviation = "Se";
        Assert.Contains("Abbreviation must start be all uppercase", lowerCase.Validate().ErrorMessages);
    }

    [Fact]
    public void ValidateSchemasInPathReportsFolderVersionAndSharedFieldErrors()
    {
        // The folder layout drives the checks. Files must sit in a folder named after their part,
        // and the file name carries the abbreviation and version.
        string folder = TempFolder();
        Write(folder, "PartAc/Ac-5.xml", Document(Part("Part=\"Ac\" Version=\"5\"", "Shared:Int32")));
        // Part B fields may not reuse a Part Ac field name, so both SE and XY are flagged. QQ
        // reports nothing.
        Write(folder, "PartB/SE-1.xml", Document(Part("Part=\"B\" Abbreviation=\"SE\" Version=\"1\"", "Shared:Int32")));
        Write(folder, "PartB/XY-1.xml", Document(Part("Part=\"B\" Abbreviation=\"XY\" Version=\"1\"", "Shared:Int32", "Own:Int32")));
        // The file name says version 2 but the element says 1, which gives the version error.
        Write(folder, "PartB/ZZ-2.xml", Document(Part("Part=\"B\" Abbreviation=\"ZZ\" Version=\"1\"", "Zed:Int32")));
        // An As part placed in the PartC folder is reported as misplaced.
        Write(folder, "PartC/As-2.xml", Document(Part("Part=\"As\" Version=\"2\"", "App:Int32")));
        Write(folder, "PartB/QQ-1.xml", Document(Part("Part=\"B\" Abbreviation=\"QQ\" Version=\"1\"", "Fine:Int32")));

        var writer = new StringWriter();
        var validation = new SchemaValidation(writer);
        validation.ValidateSchemasInPath(folder);
        string[] errors = writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        Assert.True(validation.HasErrors);
        // The errors are sorted ordinally, so the check does not depend on the order in which
        // files are reported.
        Assert.Equal(new[]
            {
                "PartB/SE-1.xml: error CSL0000: Field Shared already exists in Part Ac, must use another field name.",
                "PartB/XY-1.xml: error CSL0000: Field Shared already exists in Part Ac, must use another field name.",
                "PartB/ZZ-2.xml: error CSL0000: Version should be 2",
                "PartC/As-2.xml: error CSL0000:  Schema PartC/As-2.xml should be in folder PartAs",
            },
            errors.OrderBy(e => e, StringComparer.Ordinal));

        string empty = TempFolder();
        // A nil document with no schema parts still counts as an error.
        Write(empty, "PartB/SE-1.xml", $"<Instrumentation xmlns=\"{SchemaDefinitions.XmlNamespace}\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:nil=\"true\" />");
        var emptyValidation = new SchemaValidation(new StringWriter());
        emptyValidation.ValidateSchemasInPath(empty);
        Assert.True(emptyValidation.HasErrors);
    }
}
