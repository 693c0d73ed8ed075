/*
 * Models an instrumentation manifest as an XML-serializable object graph: an EtxManifest holds one
 * Provider, its default settings and a list of EtxEvent definitions, and each event carries ETW
 * settings plus schema parts whose fields drive generated code. Deserialize and Serialize on
 * EtxManifest and EtxEvent read and write whole files through static XmlSerializer instances, and
 * every HasChanged flag is kept out of the XML. FieldType is a fixed lookup table that maps each
 * field type name to Windows and ETW type text. EtxEvent uses that table to build an EventWrite
 * prototype and to count caller arguments, with counted types adding a length argument. Most types
 * define value-based Equals with matching hash codes.
 */
using Microsoft.Xbox.CommonSchema.Library.Definition;
using Microsoft.Xbox.CommonSchema.Library.Etw;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace Microsoft.Xbox.CommonSchema.Library.Manifest {
    /// <summary>
    /// Holds the ETW placement of one event as six string attributes. Equals, GetHashCode and both
    /// operators all use the same six properties, so two instances with matching text are
    /// interchangeable as dictionary keys and inside EtxEvent equality.
    /// </summary>
    [Serializable]
    public class EtxEtwEventSettings : IEquatable<EtxEtwEventSettings> {
        /// <summary>
        /// Each setting is kept as raw attribute text and nothing here parses or checks it.
        /// XmlSerializer leaves a null value out of the written XML.
        /// </summary>
        [XmlAttribute("level")]
        public string Level { get; set; }

        [XmlAttribute("channel")]
        public string Channel { get; set; }

        [XmlAttribute("task")]
        public string Task { get; set; }

        [XmlAttribute("opcode")]
        public string Opcode { get; set; }

        [XmlAttribute("keywords")]
        public string Keywords { get; set; }

        /// <summary>
        /// Message is the reference ID to the string in the Etw File string block.
        /// </summary>
        [XmlAttribute("message")]
        public string Message { get; set; }

        /// <summary>
        /// The static object.Equals used here returns true for two nulls and false for one null
        /// before calling the virtual Equals, so == and != handle null operands without throwing.
        /// </summary>
        public static bool operator ==(EtxEtwEventSettings left, EtxEtwEventSettings right) {
            return Equals(left, right);
        }

        public static bool operator !=(EtxEtwEventSettings left, EtxEtwEventSettings right) {
            return !Equals(left, right);
        }

        /// <summary>
        /// The string comparisons are ordinal and case-sensitive, and a null property equals only a
        /// null property. For example, Level "4" against "4 " makes the instances unequal.
        /// </summary>
        public bool Equals(EtxEtwEventSettings other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return string.Equals(Level, other.Level)
                   && string.Equals(Channel, other.Channel)
                   && string.Equals(Task, other.Task)
                   && string.Equals(Opcode, other.Opcode)
                   && string.Equals(Keywords, other.Keywords)
                   && string.Equals(Message, other.Message);
        }

        /// <summary>
        /// Combines the same six properties that Equals compares, treating null as 0 and folding
        /// each one in as hash*397 XOR next. The unchecked block lets the multiplication wrap on
        /// overflow instead of throwing in a checked build, and equal instances always hash alike.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hashCode = (Level != null
                                    ? Level.GetHashCode()
                                    : 0);
                hashCode = (hashCode * 397) ^
                           (Channel != null
                                ? Channel.GetHashCode()
                                : 0);
                hashCode = (hashCode * 397) ^
                           (Task != null
                                ? Task.GetHashCode()
                                : 0);
                hashCode = (hashCode * 397) ^
                           (Opcode != null
                                ? Opcode.GetHashCode()
                                : 0);
                hashCode = (hashCode * 397) ^
                           (Keywords != null
                                ? Keywords.GetHashCode()
                                : 0);
                hashCode = (hashCode * 397) ^
                           (Message != null
                                ? Message.GetHashCode()
                                : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// MemberwiseClone copies the six references. Because they are immutable strings, assigning
        /// a property on the clone leaves the original untouched.
        /// </summary>
        public EtxEtwEventSettings Clone() {
            return (EtxEtwEventSettings) MemberwiseClone();
        }

        /// <summary>
        /// Requires the exact runtime type, so an instance of a derived class never equals a base
        /// instance, even with identical settings.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((EtxEtwEventSettings) obj);
        }
    }

    /// <summary>
    /// Groups the provider-level ETW definitions as five XML arrays, each written as a wrapper
    /// element with one child per item. This class has no equality override, so comparisons of it
    /// fall back to reference identity.
    /// </summary>
    [Serializable]
    public class EtxEtwProviderSettings {
        [XmlArray("levels")]
        [XmlArrayItem("level")]

        public Collection<EtwLevel> Levels { get; set; }

        [XmlArray("tasks")]
        [XmlArrayItem("task")]
        public Collection<EtwTask> Tasks { get; set; }
        [XmlArray("opcodes")]
        [XmlArrayItem("opcode")]
        public Collection<EtwOpcode> Opcodes { get; set; }
        [XmlArray("channels")]
        [XmlArrayItem("channel")]
        public Collection<EtwChannel> Channels { get; set; }
        [XmlArray("keywords")]
        [XmlArrayItem("keyword")]
        public Collection<EtwKeyword> Keywords { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the same five Collection instances, so
        /// adding or removing items through either object changes both.
        /// </summary>
        public EtxEtwProviderSettings Clone() {
            return (EtxEtwProviderSettings) MemberwiseClone();
        }
    }

    /// <summary>
    /// Describes one event: attributes for name, sampling, SLA, upload and disabled state, plus ETW
    /// settings and up to four schema parts. Only parts B and C feed the generated prototype and
    /// the argument count.
    /// </summary>
    [Serializable]
    [XmlRoot("Event")]
    public class EtxEvent : IEquatable<EtxEvent> {
        #region ctor

        /// <summary>
        /// Built once for the type and shared by every Serialize and Deserialize call on single
        /// events.
        /// </summary>
        public static readonly XmlSerializer EventSerializer = new XmlSerializer(typeof(EtxEvent));

        /// <summary>
        /// Editor-side dirty flag. It is not written to XML and is not part of Equals or
        /// GetHashCode, so toggling it never makes two events compare differently.
        /// </summary>
        [XmlIgnore]
        public bool HasChanged { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before applying attributes, so an event file that
        /// omits latency or priority keeps "ProviderDefault" rather than null.
        /// </summary>
        public EtxEvent() {
            Latency = "ProviderDefault";
            Priority = "ProviderDefault";
        }

        #endregion

        #region Operators

        /// <summary>
        /// As with the settings class, both operators go through object.Equals, which handles nulls
        /// before calling the virtual Equals.
        /// </summary>
        public static bool operator ==(EtxEvent left, EtxEvent right) {
            return Equals(left, right);
        }

        public static bool operator !=(EtxEvent left, EtxEvent right) {
            return !Equals(left, right);
        }
        #endregion

        #region Xml Stuff

        /// <summary>Name of the event	required:yes
        /// </summary>        
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Population sampling rate percentage, 0-100	required:no
        /// default="none"
        /// </summary>        
        [XmlAttribute]
        public string PopulationSampleRate { get; set; }

        #region SLA

        /// <summary>
        /// Latency and Priority, like Anonymous, are serialized but left out of Equals and
        /// GetHashCode, so editing only these leaves two events equal.
        /// </summary>
        [XmlAttribute]
        public string Latency { get; set; }

        [XmlAttribute]
        public string Priority { get; set; }

        #endregion

        /// <summary>Whether uploading this event's data to the XSAS endpoint is enabled. If this attribute is missing then the value of the provider's uploadEnabled attribute is used instead.
        /// required:no
        /// </summary>        
        [XmlAttribute]
        public string UploadEnabled { get; set; }

        /// <summary>Whether this event is disabled	required:no
        /// </summary>        
        [XmlAttribute]
        public bool Disabled { get; set; }

        /// <summary>
        /// Kept as free text; no code here interprets it.
        /// </summary>
        [XmlAttribute]
        public string Anonymous { get; set; }        

        /// <summary>
        /// Follows the XmlSerializer convention of a Specified companion member, so the disabled
        /// attribute is written only when Disabled is true. With no setter, reading a file sets
        /// Disabled alone.
        /// </summary>
        [XmlIgnore]
        public bool DisabledSpecified { get { return Disabled; } }

        /// <summary>describes how the logging library should store the event in ETW
        /// </summary>        
        public EtxEtwEventSettings ETW { get; set; }

        /// <summary>description is primarily for mouse-over	required:no
        /// </summary>        
        public string Description { get; set; }

        /// <summary>
        /// The A parts take part only in equality and hashing. GetPrototype and
        /// FetchNumberOfArgumentsFromCaller read just PartB and PartC.
        /// </summary>
        public SchemaPart PartAs { get; set; }

        public SchemaPart PartAc { get; set; }

        public SchemaPart PartB { get; set; }

        public SchemaPart PartC { get; set; }

        #endregion

        /// <summary>
        /// Builds the C-style declaration text "EventWrite" + eventName + "(" + parameters + ")"
        /// from the fields in list order. A null or empty event name, a null provider or a null
        /// field list yields an empty string rather than a partial prototype. An empty field list
        /// gives "EventWriteLogin()" for an event named Login.
        /// </summary>
        public static string GetPrototype(string eventName, BindingList<SchemaField> privateFields, Provider myProvider) {
            if (string.IsNullOrEmpty(eventName) || myProvider == null || privateFields == null) {
                return string.Empty;
            }

            var prototype = "EventWrite" + eventName + "(";

            bool first = true;

            // The first flag places ", " only between parameters, never before the first one or
            // after the last.
            foreach(var field in privateFields)
            {
                if(!first)
                {
                    prototype += ", ";
                }

                first = false;

                // Each field's text comes from its FieldType entry, and a type name absent from
                // the table throws ArgumentException out of this method. Example: fields Id of
                // type Int32 and Data of type Binary produce "EventWriteLogin(__in const signed
                // int Id, __in const unsigned int Data_len, __in_ecount(Data_len) const BYTE*
                // Data)".
                prototype += FieldType.GetPrototype(field.Name, field.FieldType);
            }

            prototype += ")";

            return prototype;
        }

        /// <summary>
        /// Opens the file read-only and disposes the stream even if the XML is malformed.
        /// XmlSerializer reports bad content as InvalidOperationException.
        /// </summary>
        public static EtxEvent Deserialize(string filePath) {
            using (var stream = File.OpenRead(filePath)) {
                return (EtxEvent) EventSerializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Appends the PartB fields and then the PartC fields into one list, so part B parameters
        /// always come first in the prototype. A missing part contributes nothing.
        /// </summary>
        public string GetPrototype(Provider myProvider) {
            var privateFields = new BindingList<SchemaField>();

            if (PartB != null) {
                foreach (var field in PartB.Fields) {
                    privateFields.Add(field);
                }
            }

            if (PartC != null) {
                foreach (var field in PartC.Fields) {
                    privateFields.Add(field);
                }
            }

            return GetPrototype(Name, privateFields, myProvider);
        }

        /// <summary>
        /// File.Create replaces any existing file at the path before the XML is written.
        /// </summary>
        public void Serialize(string filePath) {
            using (var stream = File.Create(filePath)) {
                EventSerializer.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Counts the arguments a caller passes to the generated EventWrite function, matching what
        /// GetPrototype emits. There is one argument per field in parts B and C, plus one more for
        /// each implicit-length type, whose length travels separately. For example, part B with
        /// Int32 and CountedUnicodeString fields and part C with one Binary field gives 1 + 2 + 2 =
        /// 5. Null parts or null field lists count as zero.
        /// </summary>
        public int FetchNumberOfArgumentsFromCaller() {
            int numArguments = 0;

            if (PartB != null && PartB.Fields != null) {
                foreach (var schemaField in PartB.Fields) {
                    numArguments++;

                    // GetFieldType throws ArgumentException for an unknown type name, so a single
                    // bad field aborts the whole count.
                    if (FieldType.GetFieldType(schemaField.FieldType).IsImplicitLength) {
                        numArguments++;
                    }
                }
            }

            if (PartC != null && PartC.Fields != null) {
                foreach (SchemaField schemaField in PartC.Fields) {
                    numArguments++;

                    if (FieldType.GetFieldType(schemaField.FieldType).IsImplicitLength) {
                        numArguments++;
                    }
                }
            }

            return numArguments;
        }


        #region Equals

        /// <summary>
        /// Compares only part C of two events, through SchemaPart.ContentEquals. The == test covers
        /// identical references and two null parts. When this part is null and the other is not,
        /// that == alone decides; otherwise ContentEquals on this part decides.
        /// </summary>
        public bool PartCContentEquals(EtxEvent other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return PartC == other.PartC ||
                    ((PartC != null) && PartC.ContentEquals(other.PartC));
        }

        /// <summary>
        /// Leaves out HasChanged, Latency, Priority and Anonymous. ETW uses the value equality of
        /// EtxEtwEventSettings, the parts use whatever Equals SchemaPart defines, and strings
        /// compare ordinally and case-sensitively.
        /// </summary>
        public bool Equals(EtxEvent other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Disabled.Equals(other.Disabled)
                   && string.Equals(Name, other.Name)
                   && string.Equals(PopulationSampleRate, other.PopulationSampleRate)
                   && string.Equals(UploadEnabled, other.UploadEnabled)
                   && Equals(ETW, other.ETW)
                   && string.Equals(Description, other.Description)
                   && Equals(PartAs, other.PartAs)
                   && Equals(PartAc, other.PartAc)
                   && Equals(PartB, other.PartB)
                   && Equals(PartC, other.PartC);
        }

        /// <summary>
        /// Matching the exact runtime type keeps a derived event from equaling a base one before
        /// deferring to the typed Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((EtxEvent) obj);
        }

        /// <summary>
        /// Used to determine if the event definition has changed.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() {
            // Folds the same ten members that Equals compares, in a fixed order, as hash*397 XOR
            // member hash, with null as 0 and wrapping on overflow. Reordering these steps changes
            // the values produced but not equality.
            unchecked {
                int hashCode = (Name != null
                                    ? Name.GetHashCode()
                                    : 0);
                hashCode = (hashCode*397) ^
                           (PopulationSampleRate != null
                                ? PopulationSampleRate.GetHashCode()
                                : 0);
                hashCode = (hashCode * 397) ^
                           (UploadEnabled != null
                               ? UploadEnabled.GetHashCode()
                               : 0);
                hashCode = (hashCode * 397) ^
                           (ETW != null
                               ? ETW.GetHashCode()
                               : 0);
                hashCode = (hashCode * 397) ^
                           (Description != null
                                ? Description.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (PartAs != null
                                ? PartAs.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (PartAc != null
                                ? PartAc.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (PartB != null
                                ? PartB.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (PartC != null
                                ? PartC.GetHashCode()
                                : 0);
                // Disabled is folded in last. Because bool.GetHashCode gives 1 for true and 0 for
                // false, toggling it alone changes only the low bit of the final hash.
                hashCode = (hashCode * 397) ^
                           Disabled.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }

    /// <summary>
    /// Serialize/deserialize a schema file
    /// </summary>
    [Serializable]
    public class EtxManifest : IEquatable<EtxManifest> {
        /// <summary>
        /// Starts with an empty provider, default settings and an empty event list, so a new
        /// manifest can be edited and serialized without null checks. XmlSerializer also calls this
        /// constructor before filling the properties from a file.
        /// </summary>
        public EtxManifest() {
            Provider = new Provider();
            DefaultSettings = new ProviderSettings();
            Events = new BindingList<EtxEvent>();
        }

        /// <summary>
        /// Dirty flag for the editor; it is never serialized and is not part of manifest equality
        /// or hashing.
        /// </summary>
        [XmlIgnore]
        public bool HasChanged { get; set; }

        public Provider Provider { get; set; }

        public ProviderSettings DefaultSettings { get; set; }

        [XmlArray("Events")]
        [XmlArrayItem("Event")]
        public BindingList<EtxEvent> Events { get; set; }

        /// <summary>
        /// Shared serializer for manifest files, bound to a default XML namespace. A file whose
        /// root element is in another namespace is rejected with InvalidOperationException.
        /// </summary>
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(EtxManifest), "http://schemas.vendor.example/instrumentation/1");

        #region Operators

        public static bool operator ==(EtxManifest left, EtxManifest right) {
            return Equals(left, right);
        }

        public static bool operator !=(EtxManifest left, EtxManifest right) {
            return !Equals(left, right);
        }

        #endregion

        /// <summary>
        /// Reads a whole manifest, and the file stream is closed even when deserialization throws.
        /// </summary>
        public static EtxManifest Deserialize(string fileName) {
            using (var file = File.OpenRead(fileName)) {
                return (EtxManifest)Serializer.Deserialize(file);
            }
        }

        #region IEquatable<EtxManifest>, Equals override

        /// <summary>
        /// Value equality over the provider, the default settings and the event list. Events are
        /// compared pairwise in order with SequenceEqual, which calls EtxEvent equality, so the
        /// same events in a different order make manifests unequal. Two null lists are equal; one
        /// null list is not.
        /// </summary>
        public bool Equals(EtxManifest other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Provider equality includes its HasChanged flag, so marking the provider dirty makes
            // an otherwise identical manifest compare unequal.
            return Equals(Provider, other.Provider)
                && Equals(DefaultSettings, other.DefaultSettings)
                && ((Events == null && other.Events == null)
                    || ((Events != null && other.Events != null)
                        && Events.SequenceEqual(other.Events)));
        }

        /// <summary>
        /// Mirrors Equals: it combines the provider and default settings, then an ordered fold of
        /// every event's hash, so equal manifests produce equal hashes. For example, events e1 and
        /// e2 fold as ((0*397)^h1)*397 ^ h2.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hashCode = (Provider != null
                                    ? Provider.GetHashCode()
                                    : 0);
                hashCode = (hashCode*397) ^
                           (DefaultSettings != null
                                ? DefaultSettings.GetHashCode()
                                : 0);
                // Hashes the events in order, as Equals compares them.
                hashCode = (hashCode*397) ^
                           (Events != null
                                ? Events.Aggregate(0, (h, e) => (h*397) ^ (e != null ? e.GetHashCode() : 0))
                                : 0);
                return hashCode;
            }
        }

        #endregion

        /// <summary>
        /// Writes this manifest with the shared serializer, replacing any existing file at the
        /// path.
        /// </summary>
        public void Serialize(string fileName) {
            using (var file = File.Create(fileName)) {
                Serializer.Serialize(file, this);
            }
        }

        #region Validate

        /// <summary>
        /// Collects human-readable problems instead of throwing, and an empty result means both
        /// checks passed. The provider and event checks run independently, so a manifest reports at
        /// most two messages. The event message appears once, however many events lack a name.
        /// </summary>
        public IEnumerable<string> Validate() {
            var result = new List<String>();

            if (Provider == null) {
                result.Add("Provider section missing.");
            } else if (String.IsNullOrEmpty(Provider.Name)) {
                result.Add("Provider name cannot be empty.");
            }

            // Requires Events, and each event in it, to be non-null, since Any is called on the
            // list and reads each element's Name directly.
            if (Events.Any(eventSchema => String.IsNullOrEmpty(eventSchema.Name))) {                                   
                result.Add("Event name cannot be empty.");
            }

            return result;
        }    

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // Requires an exact type match, then lets the typed Equals do the field comparison.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((EtxManifest) obj);
        }

        #endregion
    }

    /// <summary>
    /// Describes one field type that schemas may use: its schema name, ETW type, valid ETW out
    /// types, output type name and the C parameter text used in generated prototypes. Instances
    /// come from the static AllTypes table and are looked up by EtxName.
    /// </summary>
    public class FieldType {
        #region Ctor

        /// <summary>
        /// The isImplicitCount argument sets IsImplicitLength. All arguments are stored as given,
        /// with no checks.
        /// </summary>
        public FieldType(string etxName, string description, string etwName, FieldTypeEnum typeEnum,
                          bool isImplicitCount, string[] validEtwOutTypes,
                          string etxOutTypeName, string windowsInTypeName, bool isPassedByValue, string baseWindowsType) {
            EtxName = etxName;
            Description = description;
            EtwName = etwName;
            TypeEnum = typeEnum;
            IsImplicitLength = isImplicitCount;
            ValidEtwOutTypes = validEtwOutTypes;
            EtxOutTypeName = etxOutTypeName;
            WindowsInTypeName = windowsInTypeName;
            IsPassedByValue = isPassedByValue;
            BaseWindowsType = baseWindowsType;
        }

        #endregion

        #region Members

        #region DataBags

        /// <summary>
        /// The fixed table of 20 supported types. EtxName values are unique, which GetFieldType
        /// depends on, but EtwName is not: CountedUnicodeString shares win:UnicodeString, IPv4
        /// shares win:UInt32 and IPv6 shares win:Binary. Only Binary and CountedUnicodeString are
        /// implicit-length; IPv6 instead names a fixed 16-byte buffer in its parameter text.
        /// Entries have public setters, so changing a property on a returned entry changes it for
        /// every later lookup.
        /// </summary>
        public static readonly ReadOnlyCollection<FieldType> AllTypes = new ReadOnlyCollection<FieldType>
            (new[] {
               new FieldType(
                    "UnicodeString",
                    "Null-terminated Unicode string",
                    "win:UnicodeString",
                    FieldTypeEnum.UnicodeString,
                    false,
                    new[] { "xs:string", "win:Xml" },
                    "UTF8String",
                    "__in_opt PCWSTR",
                    false,
                    "WCHAR"
                    ),
               new FieldType(
                    "Int8",
                    "Signed 8-bit integer",
                    "win:Int8",
                    FieldTypeEnum.Int8,
                    false,
                    new[] { "xs:byte" },
                    "Number",
                    "__in const char", 
                    true,
                    "char"
                    ),
               new FieldType(
                    "UInt8",
                    "Unsigned 8-bit integer",
                    "win:UInt8",
                    FieldTypeEnum.UInt8,
                    false,
                    new[] { "xs:unsignedByte", "win:HexInt8" },
                    "HexInt",
                    "__in const UCHAR",
                    true,
                    "UCHAR"
                    ),
               new FieldType(
                    "Int16",
                    "Signed 16-bit integer",
                    "win:Int16",
                    FieldTypeEnum.Int16,
                    false,
                    new[] { "xs:short" },
                    "HexInt",
                    "__in const signed short",
                    true,
                    "short"
                    ),
               new FieldType(
                    "UInt16",
                    "Unsigned 16-bit integer",
                    "win:UInt16",
                    FieldTypeEnum.UInt16,
                    false,
                    new[] { "xs:unsignedShort", "win:Port", "win:HexInt16" },
                    "HexInt",
                    "__in const unsigned short",
                    true,
                    "unsigned short"
                    ),
               new FieldType(
                    "Int32",
                    "Signed 32-bit integer",
                    "win:Int32",
                    FieldTypeEnum.Int32,
                    false,
                    new[] { "xs:int", "win:HResult" },
                    "HexInt",
                    "__in const signed int",
                    true, 
                    "int"
                    ),
               new FieldType(
                    "UInt32",
                    "Unsigned 32-bit integer",
                    "win:UInt32",
                    FieldTypeEnum.UInt32,
                    false,
                    new[] { "xs:unsignedInt", "win:PID", "win:TID", "win:IPv4", "win:ETWTIME", "win:Win32Error", "win:NTSTATUS", "win:HexInt32" },
                    "HexInt",
                    "__in const unsigned int",
                    true,
                    "unsigned int"
                    ),
               new FieldType(
                    "Int64",
                    "Signed 64-bit integer",
                    "win:Int64",
                    FieldTypeEnum.Int64,
                    false,
                    new[] { "xs:long" },
                    "HexInt",
                    "__in const signed __int64",
                    true,
                    "__int64"
                    ),
               new FieldType(
                    "UInt64",
                    "Unsigned 64-bit integer",
                    "win:UInt64",
                    FieldTypeEnum.UInt64,
                    false,
                    new[] { "xs:unsignedLong", "win:ETWTIME",  "win:HexInt64" },
                    "HexInt",
                    "__in const unsigned __int64",
                    true,
                    "unsigned __int64"
                    ),
               new FieldType(
                    "Float",
                    "32-bit floating point number",
                    "win:Float",
                    FieldTypeEnum.Float,
                    false,
                    new[] { "xs:float" },
                    "Float",
                    "__in const float",
                    true,
                    "float"
                    ),
               new FieldType(
                    "Double",
                    "64-bit floating point number",
                    "win:Double",
                    FieldTypeEnum.Double,
                    false,
                    new[] { "xs:double" },
                    "Float",
                    "__in const double",
                    true,
                    "double"
                    ),
               new FieldType(
                    "Boolean",
                    "32-bit integer where 0 is false and 1 is true",
                    "win:Boolean",
                    FieldTypeEnum.Boolean,
                    false,
                    new[] { "xs:boolean" },
                    "HexInt",
                    "__in const BOOL",
                    true,
                    "BOOL"
                    ),
               new FieldType(
                    "Binary",
                    "Byte array, size specified by an extra argument",
                    "win:Binary",
                    FieldTypeEnum.Binary,
                    true,
                    new[] { "xs:hexBinary", "win:IPv6", "win:SocketAddress" },
                    "Base64",
                    "const BYTE*",
                    false,
                    "BYTE"
                    ),
               new FieldType(
                    "GUID",
                    "16-byte GUID structure",
                    "win:GUID",
                    FieldTypeEnum.GUID,
                    false,
                    new[] { "xs:GUID" },
                    "UTF8String",
                    "__in LPCGUID",
                    false,
                    "GUID"
                    ),
               new FieldType(
                    "Pointer",
                    "An unsigned 32-bit or 64-bit value, depending on client architecture",
                    "win:Pointer",
                    FieldTypeEnum.Pointer,
                    false,
                    new[] { "win:HexInt64" },
                    "HexInt",
                    "__in_opt const void *",
                    true,
                    "void *"
                    ),
               new FieldType(
                    "FILETIME",
                    "64-bit Windows FILETIME structure",
                    "win:FILETIME",
                    FieldTypeEnum.FILETIME,
                    false,
                    new[] { "xs:dateTime", "win:DateTimeCultureInsensitive"},
                    "DateTime",
                    "__in_opt const FILETIME*",
                    false,
                    "FILETIME"
                    ),
               new FieldType(
                    "SYSTEMTIME",
                    "16-byte Windows SYSTEMTIME structure",
                    "win:SYSTEMTIME",
                    FieldTypeEnum.SYSTEMTIME,
                    false,
                    new[] { "xs:dateTime", "win:DateTimeCultureInsensitive" },
                    "DateTime",
                    "__in_opt const SYSTEMTIME*",
                    false,
                    "SYSTEMTIME"
                    ),
               new FieldType(
                    "CountedUnicodeString",
                    "Unicode string with count of characters determined by an extra argument",
                    "win:UnicodeString",
                    FieldTypeEnum.CountedUnicodeString,
                    true,
                    new[] { "xs:string", "win:Xml" },
                    "UTF8String",
                    "LPWCH",
                    false,
                    "WCHAR"
                    ),
               new FieldType(
                    "IPv4",
                    "UInt32 that should be interpreted as an IP address",
                    "win:UInt32",
                    FieldTypeEnum.IPv4,
                    false,
                    new[] { "win:IPv4" },
                    "IPv4",
                    "__in const unsigned int",
                    true,
                    "unsigned int"
                    ),
               new FieldType(
                    "IPv6",
                    "16-byte IPv6 address, in IN6_ADDR format",
                    "win:Binary",
                    FieldTypeEnum.IPv6,
                    false,
                    new[] { "win:IPv6" },
                    "IPv6",
                    "__in_ecount(16) const BYTE*",
                    false,
                    "BYTE"
                    ),
            });

        /// <summary> Key value pair given a field type name and its type.</summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldTypeName">Name of the field type.</param>
        /// <returns>Type of the output prototype for the event.</returns>
        public static string GetPrototype(string fieldName, string fieldTypeName) {
            // Resolves the type by schema name and renders the parameter text for one field,
            // throwing ArgumentException for an unknown type name.
            return GetFieldType(fieldTypeName).GetPrototype(fieldName);
        }

        #endregion

        #region Properties

        public string BaseWindowsType { get; set; }

        public string Description { get; set; }

        public string EtwName { get; set; }

        public string EtxOutTypeName { get; set; }

        public FieldTypeEnum TypeEnum { get; set; }

        public string[] ValidEtwOutTypes { get; set; }

        /// <summary>
        /// Parameter text placed before the field name in the prototype, including any annotation
        /// such as __in.
        /// </summary>
        public string WindowsInTypeName { get; set; }

        /// <summary>
        /// When true, the prototype gets an extra leading length parameter and the argument count
        /// adds one.
        /// </summary>
        public bool IsImplicitLength { get; set; }

        /// <summary>
        /// True in the table for the integer, IPv4, floating point, Boolean and Pointer entries. It
        /// is false for strings, buffers, GUID and the time structures, whose parameter text is a
        /// pointer.
        /// </summary>
        public bool IsPassedByValue { get; set; }

        public string EtxName { get; set; }

        #region HelperProperties

        /// <summary>
        /// The ten types for which IsWinRtCompatible is true. The 8- and 16-bit integers, Binary,
        /// Pointer, the time structures, IPv4 and IPv6 are not listed.
        /// </summary>
        private static readonly ReadOnlyCollection<FieldTypeEnum> WinRtCompatibleTypes = new ReadOnlyCollection<FieldTypeEnum>
            (new[] {
               FieldTypeEnum.UnicodeString,
               FieldTypeEnum.Int32,
               FieldTypeEnum.UInt32,
               FieldTypeEnum.Int64,
               FieldTypeEnum.UInt64,
               FieldTypeEnum.Float,
               FieldTypeEnum.Double,
               FieldTypeEnum.Boolean,
               FieldTypeEnum.GUID,
               FieldTypeEnum.CountedUnicodeString
            });

        /// <summary>
        /// Membership is decided by TypeEnum, so IPv4 is not compatible even though its ETW name is
        /// win:UInt32, while UInt32 is.
        /// </summary>
        public bool IsWinRtCompatible {
            get {
                return WinRtCompatibleTypes.Contains(TypeEnum);
            }
        }

        #endregion

        #endregion

        #endregion

        #region ETX Schema helper methods

        /// <summary>
        /// Converts the schema type to the windows type
        /// </summary>
        /// <param name="fieldTypeName">Name of the field type.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public static FieldType GetFieldType(string fieldTypeName) {
            // Matches EtxName with an exact ordinal, case-sensitive comparison, so "int32" or a
            // null name finds nothing. SingleOrDefault would throw InvalidOperationException if
            // two entries shared a name; the unique table names prevent that.
            var fieldType = AllTypes.SingleOrDefault(t => t.EtxName == fieldTypeName);

            if (fieldType == null) {
                throw new ArgumentException("Invalid field type: " + fieldTypeName);
            }

            return fieldType;
        }

        /// <summary>
        /// Renders one field's parameter text. Implicit-length types emit two parameters with the
        /// count first, so a field Name of type CountedUnicodeString becomes "__in const unsigned
        /// int Name_len, __in_ecount(Name_len) LPWCH Name". Other types emit WindowsInTypeName and
        /// the name, so a GUID field Id becomes "__in LPCGUID Id".
        /// </summary>
        public string GetPrototype(string fieldName) {            
            string output;

            if (IsImplicitLength) {
                // The suffixed name ties the count parameter to the __in_ecount annotation on the
                // buffer parameter that follows it.
                var countedFieldName = fieldName + "_len";

                output = "__in const unsigned int " + countedFieldName;
                output += ", __in_ecount(" + countedFieldName + ") " + WindowsInTypeName + " " + fieldName;
            } else {
                output = WindowsInTypeName + " " + fieldName;
            }

            return output;
        }

        #endregion
    }

    /// <summary>
    /// Holds the identity and contact details of the ETW provider, plus its ETW definitions.
    /// </summary>
    [Serializable]
    public class Provider : IEquatable<Provider> {
        #region State Members

        /// <summary>
        /// Unlike the event and manifest flags, this one is part of Equals and GetHashCode, so a
        /// provider marked changed never equals an unmarked copy.
        /// </summary>
        [XmlIgnore]
        public bool HasChanged { get; set; }

        #endregion

        #region Properties

        #region GeneralSettings

        /// <summary>Human-readable name for the provider
        /// </summary>
        public string Name { get; set; }

        /// <summary>Stable ID for the provider	required:yes
        /// </summary>        
        public string Guid { get; set; }

        /// <summary>Name of the organization that owns this provider
        /// </summary>
        public string Company { get; set; }

        /// <summary>Name of the application that owns this provider
        /// </summary>
        public string Application { get; set; }

        /// <summary>Contact information for this provider
        /// </summary>
        public string Contact { get; set; }

        #endregion

        /// <summary>describes how the logging library should emit provider manifest data to ETW
        /// </summary>        
        public EtxEtwProviderSettings ETW { get; set; }

        /// <summary>description is primarily for mouse-over	required:no
        /// </summary>        
        public string Description { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(Provider left, Provider right) {
            return Equals(left, right);
        }

        public static bool operator !=(Provider left, Provider right) {
            return !Equals(left, right);
        }
        #endregion

        #region IEquatable<Provider>, Equals override
        public bool Equals(Provider other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // ETW is compared with object.Equals. EtxEtwProviderSettings defines no value
            // equality, so two settings objects match only when they are the same instance or both
            // null.
            return HasChanged.Equals(other.HasChanged)
                   && string.Equals(Name, other.Name)
                   && string.Equals(Guid, other.Guid)
                   && string.Equals(Company, other.Company)
                   && string.Equals(Application, other.Application)
                   && string.Equals(Contact, other.Contact)
                   && Equals(ETW, other.ETW)
                   && string.Equals(Description, other.Description);
        }

        public override int GetHashCode() {
            unchecked {
                // The hash starts from HasChanged (1 or 0) and folds the seven remaining members
                // the same way as the other types, staying consistent with Equals.
                var hashCode = HasChanged.GetHashCode();
                hashCode = (hashCode*397) ^
                           (Name != null
                                ? Name.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (Guid != null
                                ? Guid.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (Company != null
                                ? Company.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (Application != null
                                ? Application.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (Contact != null
                                ? Contact.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (ETW != null
                                ? ETW.GetHashCode()
                                : 0);
                hashCode = (hashCode*397) ^
                           (Description != null
                                ? Description.GetHashCode()
                                : 0);
                return hashCode;
            }
        }

        #endregion

        #region Overrides of Object
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // An exact runtime type match is required before the typed comparison.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((Provider) obj);
        }
        #endregion
    }

    /// <summary>
    /// Pairs a display name with a description. Both are set by the constructor and can be
    /// reassigned later.
    /// </summary>
    public class ProviderEnabledState {
        public ProviderEnabledState(string name, string description) {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
    }
}
