/*
 * Tests that build an EtxManifest in memory, convert it with the EtwManifest constructor and check
 * both the converted provider and the C header text that its code generators write. Event,
 * Manifest and BootManifest assemble the input, and Schema takes a part name, a version and
 * "Name:Type" field specs. Generate runs one generator into a file and returns that file's text,
 * so the assertions search it as a plain string. Each header is generated for the static
 * EtwManifest.PlatformTarget, so a test sets it before generating, and a test that changes it puts
 * the default Target back afterwards.
 */
using System.Data;
using System.Xml.Serialization;
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Etw;
using Microsoft.Xbox.CommonSchema.Library.Manifest;
using Microsoft.Xbox.EtwPlus.Etw;
using Xunit;
using static Tests.SchemaXml;

namespace Tests;

/// <summary>One class, so that the tests that set EtwManifest.PlatformTarget never run at once.</summary>
public class EtwManifestTests
{
    /// <summary>
    /// Every event gets the same common part with one UInt32 TitleId field and level win:Error. The
    /// default keyword "Match" is one that Manifest declares.
    /// </summary>
    private static EtxEvent Event(string name, string channel, SchemaPart partB, SchemaPart partC, string keywords = "Match") => new EtxEvent
    {
        Name = name,
        Description = name + " happened",
        ETW = new EtxEtwEventSettings { Channel = channel, Level = "win:Error", Keywords = keywords },
        PartAc = Schema("Ac", "4", "TitleId:UInt32"),
        PartB = partB,
        PartC = partC,
    };

    /// <summary>
    /// Keyword Match and level Detail carry MessageText and keyword Net does not. The conversion
    /// test relies on this difference when it checks which entries get a message id.
    /// </summary>
    private static EtxManifest Manifest(params EtxEvent[] events)
    {
        var manifest = new EtxManifest();
        manifest.Provider.Name = "Game";
        manifest.Provider.Guid = "2b3f0a9c-5d1e-4f7a-9c11-0d6e7b8a9f10";
        manifest.Provider.ETW = new EtxEtwProviderSettings
        {
            Keywords = new() { new EtwKeyword { Name = "Match", Mask = "0x1", MessageText = "Match events" }, new EtwKeyword { Name = "Net", Mask = "0x4" } },
            Levels = new() { new EtwLevel { Name = "Detail", Value = "16", MessageText = "Details" } },
        };
        foreach (EtxEvent etxEvent in events)
        {
            manifest.Events.Add(etxEvent);
        }

        return manifest;
    }

    /// <summary>
    /// Declared masks 0x1 for Match and 0x4 for Net make the default keywords "Match Net" come out
    /// as 0x5 in the generated descriptor. Passing a keyword name the provider never declares lets
    /// a test check for the failure.
    /// </summary>
    private static EtxManifest BootManifest(string keywords = "Match Net")
    {
        EtxEvent boot = Event("Boot", "Application", Schema("B", "1", "Count:Int32", "Blob:Binary"), Schema("C", "3", "Name:UnicodeString"), keywords);
        boot.Latency = "RealTime";
        boot.Priority = "Critical";
        boot.PopulationSampleRate = "50";
        return Manifest(boot);
    }

    /// <summary>
    /// The generator is handed a path rather than a stream, so it writes out.h in a folder from
    /// TempFolder, and the text is read back from there.
    /// </summary>
    private static string Generate(EtwManifest manifest, Action<EtwManifest, string> codeGen)
    {
        string file = Path.Combine(TempFolder(), "out.h");
        codeGen(manifest, file);
        return File.ReadAllText(file);
    }

    [Fact]
    public void ManifestHoldsTemplatesItemsEventsAndStrings()
    {
        EtxManifest etx = Manifest(
            Event("Boot", "Application", Schema("B", "1", "Count:Int32", "Blob:Binary"), Schema("C", "3", "Name:UnicodeString", "Addr:IPv6")),
            Event("Quit", "Application", Schema("B", "2", "Code:Int32"), null),
            Event("Idle", "Mine", null, null));

        // The conversion is run twice: first with the last argument false, where templates start
        // at the first part B field, then with true at 664, where TitleId from the common part
        // comes first.
        EtwProvider provider = new EtwManifest(etx, "ns", "r.dll", "m.dll", false).Instrumentation.Providers[0];
        EtwTemplateField[] boot = provider.Templates[0].Datas.ToArray();
        // Each Binary field gets a UInt32 "<name>_len" field before it, and the Binary field's
        // Length names that field. An IPv6 field becomes a Binary with a fixed length of 16.
        Assert.Equal(new[] { "Count", "Blob_len", "Blob", "Name", "Addr" }, boot.Select(d => d.Name));
        Assert.Equal(new[] { "win:Int32", "win:UInt32", "win:Binary", "win:UnicodeString", "win:Binary" }, boot.Select(d => d.InType));
        Assert.Equal(new[] { null, null, "Blob_len", null, "16" }, boot.Select(d => d.Length));
        // Idle has neither part B nor part C, so with the common part left out its template has no
        // fields.
        Assert.Empty(provider.Templates[2].Datas);
        Assert.Equal(new[] { "1", "2", "3" }, provider.Events.Select(e => e.Value));
        // Events are numbered 1, 2, 3 in the order they were added. Boot, with part B at 1 and
        // part C at 3, is expected at version 3, Quit, with only part B at 2, at version 2, and
        // Idle, with no parts, at 0.
        Assert.Equal(new[] { "3", "2", "0" }, provider.Events.Select(e => e.Version));

        EtwImportChannel imported = Assert.IsType<EtwImportChannel>(Assert.Single(provider.Channels));
        Assert.Equal(("Application", "Application"), (imported.Name, imported.Chid));

        var manifest = new EtwManifest(etx, "ns", "r.dll", "m.dll", true);
        provider = manifest.Instrumentation.Providers[0];
        Assert.Equal("TitleId", provider.Templates[0].Datas[0].Name);
        // An entry with MessageText is expected to point at a string-table entry through MessageId
        // and to lose its own MessageText. Net, which has no text, gets no MessageId.
        Assert.Equal("$(string.Game.keyword.Match.message)", provider.Keywords[0].MessageId);
        Assert.Null(provider.Keywords[0].MessageText);
        Assert.Null(provider.Keywords[1].MessageId);
        Assert.Equal("$(string.Game.level.Detail.message)", provider.Levels[0].MessageId);
        Assert.Contains(manifest.Localization.Resources[0].StringTable, s => s.Id == "Game.event.2.message" && s.Value == "Quit happened");

        string file = Path.Combine(TempFolder(), "game.man");
        manifest.Serialize(file);
        using var stream = File.OpenRead(file);
        // Deserializing with the ETW events namespace checks that the written XML keeps the field
        // lengths, the import channel and the event message ids.
        var back = (EtwManifest)new XmlSerializer(typeof(EtwManifest), "http://schemas.microsoft.com/win/2004/08/events").Deserialize(stream)!;
        EtwProvider backProvider = back.Instrumentation.Providers[0];
        Assert.Equal(provider.Templates[0].Datas.Select(d => d.Length), backProvider.Templates[0].Datas.Select(d => d.Length));
        Assert.IsType<EtwImportChannel>(Assert.Single(backProvider.Channels));
        Assert.Equal("$(string.Game.event.1.message)", backProvider.Events[0].MessageId);
        // Five strings: one message for each of the three events, plus the Match keyword and the
        // Detail level.
        Assert.Equal(5, back.Localization.Resources[0].StringTable.Count);
    }

    [Fact]
    public void CodeGenEtwWritesEtwPlusDescriptorsAndCallerFields()
    {
        // PlatformTarget is static, so it is set to the default here and this test cannot depend
        // on whatever another test left behind.
        EtwManifest.PlatformTarget = new Target();
        string header = Generate(new EtwManifest(BootManifest(), "ns", "r.dll", "m.dll", true), (m, f) => m.CodeGenEtw(f));

        // Five descriptors: TitleId, Count, the generated Blob_len, Blob and Name. The common
        // TitleId field counts as field 0.
        Assert.Contains("ETX_FIELD_DESCRIPTOR Game_Boot_Fields[5] = {{EtxFieldType_UInt32,0},{EtxFieldType_Int32,0},{EtxFieldType_UInt32,0},{EtxFieldType_Binary,1},{EtxFieldType_UnicodeString,0}};", header);
        // In the descriptor, 1 is the event value, 3 its version, 2 the ETW level number of
        // win:Error and 0x5 the keyword mask.
        Assert.Contains("{{ 1, 3, 9, 2, 0, 0, 0x5 }, \"Boot\", \"0.4.SE-1.3\", Game_Boot_Fields, 5,", header);
        // The sample rate 50, RealTime latency and Critical priority set in BootManifest appear
        // here.
        Assert.Contains("EtxPopulationSample_Undefined, 50, EtxEventLatency_Undefined, EtxEventLatency_RealTime, EtxEventPriority_Undefined, EtxEventPriority_Critical }", header);
        Assert.Contains("#define EventRegisterGame() EtxRegister(&GameProvider, &GameHandle)", header);
        // Slot 0 of EventData is filled by EtxFillCommonFields_v4 rather than by a descriptor, so
        // the caller's own fields start at slot 1.
        Assert.Contains("EtxFillCommonFields_v4(&EventData[0], scratch, 64);", header);
        Assert.DoesNotContain("EventDataDescCreate(&EventData[0]", header);
        Assert.Contains("EventDataDescCreate(&EventData[1], &Count, sizeof(Count));", header);
        // The Blob's byte size is computed from its Blob_len argument.
        Assert.Contains("EventDataDescCreate(&EventData[3], Blob, (ULONG)sizeof(BYTE)*Blob_len);", header);
        Assert.Contains("return EtxEventWrite(&GameEvents[0], &GameProvider, GameHandle, ARGUMENT_COUNT_Game_Boot, EventData);", header);
        // A keyword name the provider does not declare makes generation throw a DataException.
        Assert.Throws<DataException>(() => Generate(new EtwManifest(BootManifest("Match Unknown"), "ns", "r.dll", "m.dll", true), (m, f) => m.CodeGenEtw(f)));
    }

    [Fact]
    public void CodeGenEtwForBareEtwInUserAndKernelMode()
    {
        var manifest = new EtwManifest(BootManifest(), "ns", "r.dll", "m.dll", true);
        // The finally block puts the default Target back even when an assertion fails, so later
        // tests do not generate bare-ETW output.
        try
        {
            EtwManifest.PlatformTarget = new Target { UseBareEtw = true };
            string user = Generate(manifest, (m, f) => m.CodeGenEtw(f));
            EtwManifest.PlatformTarget = new Target { UseBareEtw = true, IsKernelMode = true };
            string kernel = Generate(manifest, (m, f) => m.CodeGenEtw(f));

            // Bare ETW writes only EVENT_DESCRIPTORs, with no ETX field table. User mode registers
            // and writes through EventRegister and EventWrite.
            Assert.DoesNotContain("ETX_FIELD_DESCRIPTOR", user);
            Assert.Contains("EVENT_DESCRIPTOR GameEvents[1] =  {\n    { 1, 3, 9, 2, 0, 0, 0x5 }};", user);
            Assert.Contains("#define EventRegisterGame() EventRegister(&GameProvider, NULL, NULL, &GameHandle)", user);
            Assert.Contains("return EventWrite(GameHandle, &GameEvents[0], ARGUMENT_COUNT_Game_Boot, EventData);", user);
            // Kernel mode uses EtwRegister, EtwUnregister and EtwWrite instead, and EtwWrite takes
            // an extra NULL argument.
            Assert.Contains("#define EventRegisterGame() EtwRegister(&GameProvider, NULL, NULL, &GameHandle)", kernel);
            Assert.Contains("#define EventUnregisterGame() EtwUnregister(GameHandle)", kernel);
            Assert.Contains("return EtwWrite(GameHandle, &GameEvents[0], NULL, ARGUMENT_COUNT_Game_Boot, EventData);", kernel);
        }
        finally
        {
            EtwManifest.PlatformTarget = new Target();
        }
    }

    [Fact]
    public void CodeGenXsapiSplitsMeasurementsAndPropertiesInEachFlavour()
    {
        // Part B mixes a number, two strings and a GUID, and part C holds PlayerSessionId, so the
        // split between measurements and properties can be checked for every field kind.
        EtxManifest etx = Manifest(Event("Boot", "Application", Schema("B", "1", "Count:Int32", "Title:UnicodeString", "UserId:UnicodeString", "Id:GUID"), Schema("C", "3", "PlayerSessionId:GUID")));
        var manifest = new EtwManifest(etx, "ns", "r.dll", "m.dll", true);
        string cpp = Generate(manifest, (m, f) => m.CodeGenXsapi(f, EtwManifest.XSAPI_Ver.XSAPI_CPP));
        string cx = Generate(manifest, (m, f) => m.CodeGenXsapi(f, EtwManifest.XSAPI_Ver.XSAPI_WinRT));
        string c = Generate(manifest, (m, f) => m.CodeGenXsapi(f, EtwManifest.XSAPI_Ver.XSAPI_C));

        // The numeric Count goes into measurements, while strings and GUIDs go into properties,
        // with a GUID turned into a string first.
        Assert.Contains("measurements[L\"Count\"] = web::json::value(Count);", cpp);
        Assert.Contains("properties[L\"Title\"] = web::json::value(Title);", cpp);
        Assert.Contains("properties[L\"Id\"] = web::json::value(__eventvalue_StringFromGuid(Id));", cpp);
        Assert.Contains("measurements->Insert(L\"Count\", Count);", cx);
        Assert.Contains("properties->Insert(L\"Title\", ref new Platform::String(Title));", cx);
        // The C flavour builds escaped JSON text by streaming into measurements and properties.
        Assert.Contains("measurements << \"\\\"Count\\\":\" << Count;", c);
        Assert.Contains("properties << \"\\\"Title\\\":\" << \"\\\"\" << __eventvalue_StringFromWString(Title) << \"\\\"\";", c);
        Assert.Contains("properties << \"\\\"Id\\\":\" << \"\\\"\" << __eventvalue_StringFromGuid(Id) << \"\\\"\";", c);
        // In none of the three flavours are UserId, PlayerSessionId or the common TitleId written
        // out. PlayerSessionId is checked in both the escaped form the C flavour would use and the
        // L"..." form the C++ flavours would use.
        foreach (string header in new[] { cpp, cx, c })
        {
            Assert.DoesNotContain("\"UserId", header);
            Assert.DoesNotContain("PlayerSessionId\\\"", header);
            Assert.DoesNotContain("L\"PlayerSessionId", header);
            Assert.DoesNotContain("TitleId", header);
        }
    }
}
