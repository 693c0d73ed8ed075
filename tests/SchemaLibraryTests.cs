/*
 * Tests the schema library. Part B and Part C definitions load from strings, streams, single
 * files, lists of files and folder trees into one library. The library then answers queries for
 * the latest version by abbreviation or provider name, for Part B domains, and for lookups by
 * grouping name or id. Successive loads merge into the same library, and a bad file either throws
 * or is skipped on request. A last test round-trips SchemaDefinitions through a file and updates
 * entries matched by short name and version.
 */
using System.Data;
using System.Text;
using Microsoft.Xbox.CommonSchema.Library;
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Xunit;
using static Tests.SchemaXml;

namespace Tests;

public class SchemaLibraryTests
{
    /// <summary>
    /// Builds a Part B element whose short name is the abbreviation plus Name, so SE gives SEName.
    /// The domain is Game unless one is passed.
    /// </summary>
    private static string PartB(string abbreviation, string version, string domain = "Game") =>
        Part($"Part=\"B\" Domain=\"{domain}\" Abbreviation=\"{abbreviation}\" ShortName=\"{abbreviation}Name\" Version=\"{version}\"", "Score:Int32");

    [Fact]
    public void LoadsDefinitionsFromStringStreamFileAndFolder()
    {
        var library = new SchemaLibrary();
        library.AddSchemas(Document(PartB("SE", "1")));
        // The string and the stream both load into the same library, so version 2 from the stream
        // outranks version 1 from the string.
        library.AddSchemas(new MemoryStream(Encoding.UTF8.GetBytes(Document(PartB("SE", "2")))));
        Assert.Equal("2", library.FetchSchemaLatestVersion(SchemaPartEnum.B, "SE").Version);

        string folder = TempFolder();
        // A Part C has no abbreviation. It is fetched by Provider and ShortName joined with a dot,
        // here Game.Match.
        string file = Write(folder, "one/Game.xml", Document(Part("Part=\"C\" Provider=\"Game\" ShortName=\"Match\" Version=\"1\"", "Map:UnicodeString")));
        Write(folder, "two/XY-1.xml", Document(PartB("XY", "1")));
        library.AddSchemasFromFile(file);
        Assert.Equal("Map", library.FetchSchemaLatestVersion(SchemaPartEnum.C, "Game.Match").Fields[0].Name);

        var fromFolder = new SchemaLibrary();
        // The folder load reaches files in both the one and two subfolders.
        fromFolder.AddSchemasFromFolder(folder);
        Assert.NotNull(fromFolder.FetchSchemaLatestVersion(SchemaPartEnum.C, "Game.Match"));
        Assert.NotNull(fromFolder.FetchSchemaLatestVersion(SchemaPartEnum.B, "XY"));
    }

    [Fact]
    public void BadFileStopsTheLoadUnlessIgnored()
    {
        string folder = TempFolder();
        string[] files = { Write(folder, "bad.xml", "not xml"), Write(folder, "good.xml", Document(PartB("SE", "1"))) };

        var strict = new SchemaLibrary();
        // Without the ignore flag, the unreadable file raises InvalidOperationException.
        // Afterwards the library holds nothing from the good file either.
        Assert.Throws<InvalidOperationException>(() => strict.AddSchemasFromFiles(files));
        Assert.Null(strict.FetchSchemaLatestVersion(SchemaPartEnum.B, "SE"));

        var lenient = new SchemaLibrary();
        // With the flag set, the bad file is skipped and the good one still loads.
        lenient.AddSchemasFromFiles(files, true);
        Assert.NotNull(lenient.FetchSchemaLatestVersion(SchemaPartEnum.B, "SE"));
    }

    [Fact]
    public void PartWithoutPartAttributeIsRefused()
    {
        var library = new SchemaLibrary();
        Assert.Throws<DataException>(() => library.AddSchemas(Document(Part("Version=\"1\"", "A:Int32"))));
    }

    [Fact]
    public void BuiltInLibraryHoldsPartAsAndPartAc()
    {
        SchemaPart partAs = SchemaLibrary.Instance.PartAsSchemas.FetchLatestSchema();
        SchemaPart partAc = SchemaLibrary.Instance.PartAcSchemas.FetchLatestSchema();

        Assert.Equal(SchemaPartEnum.As, partAs.Part);
        Assert.NotEmpty(partAs.Fields);
        // The built-in Part Ac may be version 3, 4 or 7, and it must pass its own validation.
        Assert.Contains(partAc.Version, new[] { "3", "4", "7" });
        Assert.False(partAc.Validate().HasErrors);
    }

    [Fact]
    public void QueriesFindLatestVersionsDomainsAndLookups()
    {
        var library = new SchemaLibrary();
        library.AddSchemas(Document(PartB("SE", "9"), PartB("SE", "10"), PartB("XY", "1", "Media"), PartB("ZP", "2", "Media"), PartB("ZP", "010", "Media")));

        // Versions compare as numbers: 10 beats 9, which a text comparison would reverse.
        Assert.Equal("10", library.FetchSchemaLatestVersion(SchemaPartEnum.B, "SE").Version);
        Assert.Null(library.FetchSchemaLatestVersion(SchemaPartEnum.B, "ZZ"));
        Assert.Equal(new[] { "Game", "Media" }, library.AllPartBDomains.OrderBy(d => d));
        Assert.Equal(new[] { "10", "9" }, library.FetchPartBSchemasByDomains(new[] { "Game" }).Select(s => s.Version).OrderBy(v => v));
        // A null domain list yields no schemas rather than an error.
        Assert.Empty(library.FetchPartBSchemasByDomains(null));

        var partB = library.PartBSchemas;
        // The grouping name is the domain plus the short name. A wrong domain or an absent version
        // gives null.
        Assert.Equal("9", partB.SafeGetSchemaByGroupingNameVersion("Game", "SEName", "9").Version);
        Assert.Null(partB.SafeGetSchemaByGroupingNameVersion("Game", "SEName", "8"));
        Assert.Null(partB.SafeGetSchemaByGroupingNameVersion("Nope", "SEName", "9"));
        Assert.Equal("10", partB.SafeGetLatestSchemaByGroupingName("Game", "SEName").Version);
        Assert.Equal("9", partB.SafeGetSchemaByIdVersion("SE", "9").Version);
        Assert.Equal("10", partB.SafeGetLatestSchemaById("SE").Version);
        // Ids are abbreviations, so a short name given as an id finds nothing.
        Assert.Null(partB.SafeGetLatestSchemaById("SEName"));
        // Likewise 010 outranks 2, and the version keeps its leading zero.
        Assert.Equal("010", library.FetchSchemaLatestVersion(SchemaPartEnum.B, "ZP").Version);
        // UniqueVersionedName joins the abbreviation and the version with a hyphen.
        Assert.Equal(new[] { "SE-10", "XY-1", "ZP-010" }, partB.FetchAllLatestVersions().Select(s => s.UniqueVersionedName).OrderBy(n => n));
    }

    [Fact]
    public void DefinitionsRoundTripAndAddByShortNameVersion()
    {
        var library = new SchemaLibrary();
        library.AddSchemas(Document(PartB("SE", "1"), PartB("XY", "2")));
        var definitions = new SchemaDefinitions();
        // Ordering by abbreviation puts SE at index 0, which the checks after the update rely on.
        foreach (SchemaPart part in library.PartBSchemas.OrderBy(p => p.Abbreviation))
        {
            definitions.AddSchemaByShortNameVersion(part);
        }

        string file = Path.Combine(TempFolder(), "defs.xml");
        definitions.Serialize(file);
        SchemaDefinitions back = SchemaDefinitions.Deserialize(file);
        Assert.Equal(definitions.SchemaParts, back.SchemaParts);
        // Parts read back must be equal and must also hash alike, so Equals and GetHashCode agree.
        Assert.Equal(definitions.SchemaParts.Select(p => p.GetHashCode()), back.SchemaParts.Select(p => p.GetHashCode()));

        var update = new SchemaPart { ShortName = "SEName", Version = "1", Description = "new", Fields = new() { new SchemaField { Name = "Other", FieldType = "UInt8" } } };
        // This has the same short name and version as SE version 1, so that entry is updated in
        // place. The count stays 2, and the description and fields are replaced. The abbreviation,
        // absent from the update, stays SE.
        back.AddSchemaByShortNameVersion(update);
        Assert.Equal(2, back.SchemaParts.Count);
        Assert.Equal("new", back.SchemaParts[0].Description);
        Assert.Equal("Other", back.SchemaParts[0].Fields.Single().Name);
        Assert.Equal("SE", back.SchemaParts[0].Abbreviation);

        // A new version of the same short name is added as a third entry.
        back.AddSchemaByShortNameVersion(new SchemaPart { ShortName = "SEName", Version = "2" });
        Assert.Equal(3, back.SchemaParts.Count);
    }
}
