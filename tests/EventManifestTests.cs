/*
 * Tests the event manifest model in three ways. A manifest holding one event is written to a
 * temporary file, read back and compared for equality, then checked with Validate for its error
 * messages. An event's C-style prototype and argument count are built from its Part B and Part C
 * fields. ETW channel, level, opcode, task and keyword names resolve to values, from built-in
 * tables or from supplied lists.
 */
using System.ComponentModel;
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Etw;
using Microsoft.Xbox.CommonSchema.Library.Manifest;
using Xunit;
using static Tests.SchemaXml;

namespace Tests;

public class EventManifestTests
{
    [Fact]
    public void ManifestRoundTripsAndValidates()
    {
        var manifest = new EtxManifest();
        manifest.Provider.Name = "Game";
        manifest.Provider.Guid = "2b3f0a9c-5d1e-4f7a-9c11-0d6e7b8a9f10";
        manifest.Events.Add(new EtxEvent
        {
            Name = "Boot",
            Description = "boots",
            ETW = new EtxEtwEventSettings { Channel = "Application", Level = "win:Error", Keywords = "Net" },
            PartB = Schema("B", "2", "Count:Int32"),
            PartC = Schema("C", "3", "Data:Binary"),
        });

        string file = Path.Combine(TempFolder(), "game.etx");
        manifest.Serialize(file);
        // The round trip passes only if the manifest read back compares equal to the one written.
        Assert.Equal(manifest, EtxManifest.Deserialize(file));
        Assert.Empty(manifest.Validate());

        var broken = new EtxManifest();
        broken.Events.Add(new EtxEvent());
        // An empty provider name and an empty event name each give one message, with the
        // provider's message first.
        Assert.Equal(new[] { "Provider name cannot be empty.", "Event name cannot be empty." }, broken.Validate());
        broken.Provider = null;
        Assert.Contains("Provider section missing.", broken.Validate());
    }

    [Fact]
    public void PrototypeAndArgumentCountExpandImplicitLengthFields()
    {
        var etxEvent = new EtxEvent { Name = "Boot", PartB = Schema("B", "2", "Count:Int32"), PartC = Schema("C", "3", "Data:Binary") };

        // Int32 becomes signed int, and the Binary field becomes two arguments: a length Data_len
        // and a BYTE pointer counted by it. That is why two fields give three arguments.
        Assert.Equal("EventWriteBoot(__in const signed int Count, __in const unsigned int Data_len, __in_ecount(Data_len) const BYTE* Data)",
            etxEvent.GetPrototype(new Provider()));
        Assert.Equal(3, etxEvent.FetchNumberOfArgumentsFromCaller());
        // With no fields the prototype is an empty string, not an empty EventWrite call.
        Assert.Equal(string.Empty, EtxEvent.GetPrototype("Boot", new BindingList<SchemaField>(), null));
    }

    [Fact]
    public void NamesResolveToValues()
    {
        // With a null custom list, built-in names resolve from their own tables.
        Assert.Equal("9", EtwChannel.NameToValue<EtwChannel>("Application", null));
        Assert.Equal("16", EtwChannel.NameToValue("Mine", new[] { new EtwChannel { Name = "Mine", Value = "16" } }));
        Assert.Equal("2", EtwLevel.NameToValue<EtwLevel>("win:Error", null));
        Assert.Equal("1", EtwOpcode.NameToValue<EtwOpcode>("win:Start", null));
        Assert.Equal("3", EtwTask.NameToValue("Load", new[] { new EtwTask { Name = "Load", Value = "3" } }));
        Assert.Equal("0x2000000000000", EtwKeyword.NameToValue<EtwKeyword>("win:WDIContext", null));
        // Keywords resolve to their Mask, 0x4, not to their Value, 4.
        Assert.Equal("0x4", EtwKeyword.NameToValue("Net", new[] { new EtwKeyword { Name = "Net", Mask = "0x4", Value = "4" } }));
        // A name missing from the supplied list resolves to 0.
        Assert.Equal("0", EtwKeyword.NameToValue("Unknown", new[] { new EtwKeyword { Name = "Net", Mask = "0x4" } }));
    }
}
