namespace Microsoft.Xbox.EtwPlus.Etw
{
    using global::Microsoft.Xbox.CommonSchema.Library;
    using global::Microsoft.Xbox.CommonSchema.Library.Definition;
    using global::Microsoft.Xbox.CommonSchema.Library.Etw;
    using global::Microsoft.Xbox.CommonSchema.Library.Manifest;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Data;
    using System.Globalization;
    using Microsoft.Xbox.EtwPlus.Extensions;

    [XmlRoot("instrumentationManifest")]
    public class EtwManifest
    {
        public enum XSAPI_Ver : int
        {
            XSAPI_CPP,
            XSAPI_WinRT,
            XSAPI_C
        };

        private static XmlSerializer etwSerializer = new XmlSerializer(typeof(EtwManifest), "http://schemas.microsoft.com/win/2004/08/events");
        
        [XmlIgnore]
        private EtxManifest myEtxManifest;
        private string schemaLocation = "http://schemas.microsoft.com/win/2004/08/events eventman.xsd";

        public static Target PlatformTarget { get; set; } = new Target();

        public EtwManifest()
        {
        }

        public EtwManifest(EtxManifest etxManifest, string projectionNamespace, string resourceFileName, string messageFileName, Boolean includesPartA)
        {
            if (etxManifest == null)
            {
                throw new ArgumentNullException("etxManifest");
            }

            myEtxManifest = etxManifest;
            EtwProvider etwProvider = new EtwProvider();
            etwProvider.Name = etxManifest.Provider.Name;
            etwProvider.Guid = "{" + etxManifest.Provider.Guid + "}";
            etwProvider.Symbol = etxManifest.Provider.Name;
            etwProvider.ProjectionNamespace = projectionNamespace;
            etwProvider.ResourceFileName = resourceFileName;
            etwProvider.MessageFileName = messageFileName;

            if (etxManifest.Provider.ETW != null)
            {
                etwProvider.Keywords = CopyItemListToEtwFormat<EtwKeyword, EtwKeyword>(etxManifest.Provider.ETW.Keywords, etwProvider, "keyword");
                etwProvider.Levels = CopyItemListToEtwFormat<EtwLevel, EtwLevel>(etxManifest.Provider.ETW.Levels, etwProvider, "level");
                etwProvider.Opcodes = CopyItemListToEtwFormat<EtwOpcode, EtwOpcode>(etxManifest.Provider.ETW.Opcodes, etwProvider, "opcode");
                etwProvider.Tasks = CopyItemListToEtwFormat<EtwTask, EtwTask>(etxManifest.Provider.ETW.Tasks, etwProvider, "task");
                etwProvider.Channels = CopyItemListToEtwFormat<EtwChannel, EtwItem>(etxManifest.Provider.ETW.Channels, etwProvider, "channel");
            }

            if (etxManifest.Events != null && etxManifest.Events.Count > 0)
            {
                int eventValue = 1;

                etwProvider.Events = new Collection<EtwEvent>();
                etwProvider.Templates = new Collection<EtwTemplate>();

                foreach (EtxEvent etxEvent in etxManifest.Events)
                {
                    EtwEvent etwEvent = new EtwEvent();
                    EtwTemplate etwTemplate = new EtwTemplate();

                    etwEvent.Symbol = etxEvent.Name;
                    etwEvent.Value = eventValue.ToString();
                    eventValue++;

                    if (etxEvent.PartC != null)
                    {
                        etwEvent.Version = etxEvent.PartC.Version;
                    }
                    else
                    {
                        if (etxEvent.PartB != null)
                        {
                            etwEvent.Version = etxEvent.PartB.Version;
                        }
                        else
                        {
                            etwEvent.Version = "0";
                        }
                    }

                    etwEvent.Template = etxEvent.Name + "_t";

                    if (etxEvent.ETW != null)
                    {
                        etwEvent.Channel = etxEvent.ETW.Channel;
                        if (etwEvent.Channel != null)
                        {
                            etwProvider.AddImportChannel(etwEvent.Channel);
                        }

                        etwEvent.Keywords = etxEvent.ETW.Keywords;
                        etwEvent.Level = etxEvent.ETW.Level;
                        etwEvent.Opcode = etxEvent.ETW.Opcode;
                        etwEvent.Task = etxEvent.ETW.Task;
                    }

                    if (etxEvent.Description != null)
                    {
                        etwEvent.MessageId = AddString(etxManifest.Provider.Name, "event", etwEvent.Value, etxEvent.Description);
                    }

                    etwTemplate.TId = etwEvent.Template;
                    etwTemplate.Datas = new Collection<EtwTemplateField>();

                    if (includesPartA)
                    {
                        etwTemplate.AddFields(etxEvent.PartAc);
                    }

                    etwTemplate.AddFields(etxEvent.PartB);
                    etwTemplate.AddFields(etxEvent.PartC);
                    etwEvent.TemplateObject = etwTemplate;

                    etwProvider.Events.Add(etwEvent);
                    etwProvider.Templates.Add(etwTemplate);
                }
            }

            this.Instrumentation = new EtwInstrumention();
            this.Instrumentation.Providers = new Collection<EtwProvider>();
            this.Instrumentation.Providers.Add(etwProvider);
        }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = System.Xml.Schema.XmlSchema.InstanceNamespace)]
        public string SchemaLocation
        {
            get { return schemaLocation; }
            set { schemaLocation = value; }
        }

        [XmlElement("instrumentation")]
        public EtwInstrumention Instrumentation { get; set; }

        [XmlElement("localization")]
        public EtwLocalization Localization { get; set; }

        public void Serialize(string fileName)
        {
            XmlSerializerNamespaces etwnamespaces = new XmlSerializerNamespaces();
            etwnamespaces.Add("trace", "http://schemas.microsoft.com/win/2004/08/events/trace");
            etwnamespaces.Add("xsi", System.Xml.Schema.XmlSchema.InstanceNamespace);
            etwnamespaces.Add("win", "http://manifests.microsoft.com/win/2004/08/windows/events");
            etwnamespaces.Add("xs", System.Xml.Schema.XmlSchema.Namespace);

            using (FileStream stream = File.Create(fileName))
            {
                etwSerializer.Serialize(stream, this, etwnamespaces);
            }
        }

        public Collection<TNewItem> CopyItemListToEtwFormat<T, TNewItem>(IEnumerable<T> list, EtwProvider myProvider, string itemTypeName)
            where T : EtwItem
            where TNewItem : EtwItem
        {
            if (myProvider == null)
            {
                throw new ArgumentNullException("myProvider");
            }

            Collection<TNewItem> newColl = null;

            if (list != null)
            {
                newColl = new Collection<TNewItem>();

                foreach (T item in list)
                {
                    TNewItem newItem = (TNewItem)item.Clone();
                    if (newItem.MessageText != null)
                    {
                        newItem.MessageId = AddString(myProvider.Name, itemTypeName, newItem.Name, newItem.MessageText);
                        newItem.MessageText = null;
                    }
                    newColl.Add(newItem);
                }
            }

            return newColl;
        }

        #region Code Generation

        public void CodeGenEtw(string fileName)
        {
            const String FileHeaderEtw = @"
//**********************************************************************`
//* This is an include file generated by EtwPlusTool.                  *`
//*                                                                    *`
//* Copyright (c) Microsoft Corporation. All Rights Reserved.          *`
//**********************************************************************`
#pragma once
#pragma pack(push, 16)

#include ""EtwPlus.h""

#if defined(__cplusplus)
extern ""C"" {
#endif

// Field Descriptors, used in the ETX_EVENT_DESCRIPTOR array below
//
";

            using (StreamWriter streamWriter = new StreamWriter(fileName, false))
            {
                EtwProvider etwProvider = this.Instrumentation.Providers[0];

                streamWriter.Write(FileHeaderEtw);

                if (!PlatformTarget.UseBareEtw)
                {
                    foreach (EtwEvent e in etwProvider.Events)
                    {
                        streamWriter.Write("EXTERN_C __declspec(selectany) ETX_FIELD_DESCRIPTOR {2}_{0}_Fields[{1}] = {{", e.Symbol, e.TemplateObject.Datas.Count, this.myEtxManifest.Provider.Name);

                        Boolean firstField = true;
                        foreach (EtwTemplateField t in e.TemplateObject.Datas)
                        {
                            streamWriter.Write("{0}{{EtxFieldType_{1},{2}}}", firstField ? String.Empty : ",", t.EtxFieldType.EtxName, t.IsImplicitLength ? "1" : "0");
                            firstField = false;
                        }

                        streamWriter.Write("};\r\n");
                    }
                }

                this.BuildEventMapping(etwProvider, streamWriter);

                streamWriter.Write(EventArrayHeader, this.myEtxManifest.Provider.Name, this.myEtxManifest.Events.Count, (PlatformTarget.UseBareEtw ? "EVENT_DESCRIPTOR" : "ETX_EVENT_DESCRIPTOR"));

                this.BuildEventDescriptor(etwProvider, streamWriter);

                if (PlatformTarget.UseBareEtw)
                {
                    streamWriter.Write(RegisterUnregisterBodyBareEtw, this.myEtxManifest.Provider.Name, (PlatformTarget.IsKernelMode ? "Etw" : "Event"));
                }
                else
                {
                    streamWriter.Write(RegisterUnregisterBody, this.myEtxManifest.Provider.Name);
                }

                for (int i = 0; i < this.myEtxManifest.Events.Count; i++)
                {
                    EtwEvent etwEvent = etwProvider.Events[i];
                    EtxEvent etxEvent = this.myEtxManifest.Events[i];

                    int numberOfArgumentsFromCaller = etxEvent.FetchNumberOfArgumentsFromCaller();
                    int numberOfArgumentsToEtw = etwEvent.TemplateObject.Datas.Count;

                    streamWriter.Write(EventEnabledAPI, etxEvent.Name);
                    if (etxEvent.PartAc.Version == "3")
                    {
                        streamWriter.Write(EventAPIHeader_v3, etxEvent.Name, etxEvent.GetPrototype(this.myEtxManifest.Provider), numberOfArgumentsToEtw, this.myEtxManifest.Provider.Name, etxEvent.PartAc.Version, i);
                    }
                    else if (etxEvent.PartAc.Version == "4" || etxEvent.PartAc.Version == "7")
                    {
                        streamWriter.Write(EventAPIHeader_v4, etxEvent.Name, etxEvent.GetPrototype(this.myEtxManifest.Provider), numberOfArgumentsToEtw, this.myEtxManifest.Provider.Name, etxEvent.PartAc.Version, i, 64);
                    }

                    int index = 0;
                    foreach (EtwTemplateField field in etwEvent.TemplateObject.Datas)
                    {
                        if (index >= numberOfArgumentsToEtw - numberOfArgumentsFromCaller)
                        {
                            streamWriter.Write("    EventDataDescCreate(&EventData[{0}], ", index);
                            if (field.EtxFieldType.IsPassedByValue)
                            {
                                streamWriter.WriteLine("&{0}, sizeof({0}));", field.Name);
                            }
                            else if (field.EtxFieldType.EtxName == "UnicodeString")
                            {
                                streamWriter.WriteLine("({0} != NULL) ? {0} : L\"\", ({0} != NULL) ? (ULONG)((wcslen({0}) + 1) * sizeof(WCHAR)) : (ULONG)sizeof(L\"\"));", field.Name);
                            }
                            else if (field.Length != null)
                            {
                                streamWriter.WriteLine("{0}, (ULONG)sizeof({2})*{1});", field.Name, field.Length, field.EtxFieldType.BaseWindowsType);
                            }
                            else
                            {
                                streamWriter.WriteLine("{0}, sizeof({1}));", field.Name, field.EtxFieldType.BaseWindowsType);
                            }
                        }

                        index++;
                    }

                    streamWriter.Write(PlatformTarget.IsKernelMode ? EventAPIFooterKernelMode : PlatformTarget.UseBareEtw ? EventAPIFooterBareEtwUserMode : EventAPIFooterUserMode, this.myEtxManifest.Provider.Name, etxEvent.Name, i, PlatformTarget.UseBareEtw ? String.Empty : ".EtwDescriptor");
                }

                streamWriter.Write(FileFooter);
            }
        }

        public void CodeGenXsapi(string fileName, XSAPI_Ver version)
        {
            const String EventRegisterUnregisterXsapiStubs = @"
/*++
    Routine was needed by Etw clients. Adding to support ported code.
 --*/
__inline
HRESULT EventRegister{0}() {{ return S_OK; }}

/*++
    Routine was needed by Etw clients. Adding to support ported code.
 --*/
__inline
HRESULT EventUnregister{0}() {{ return S_OK;  }}
";

            using (StreamWriter streamWriter = new StreamWriter(fileName, false))
            {
                EtwProvider etwProvider = this.Instrumentation.Providers[0];

                streamWriter.Write(FileHeadersXsapi[(int)version]);

                streamWriter.Write(EventRegisterUnregisterXsapiStubs, myEtxManifest.Provider.Name);

                streamWriter.Write(EventDefinitionPrefixesXsapi[(int)version]);
                
                for (int i = 0; i < this.myEtxManifest.Events.Count; i++)
                {
                    EtwEvent etwEvent = etwProvider.Events[i];
                    EtxEvent etxEvent = this.myEtxManifest.Events[i];

                    int numberOfArgumentsFromCaller = etxEvent.FetchNumberOfArgumentsFromCaller();
                    int numberOfArgumentsToEtw = etwEvent.TemplateObject.Datas.Count;

                    streamWriter.Write(EventEnabledAPI, etxEvent.Name);
                    streamWriter.Write(EventApiHeadersXsapi[(int)version], etxEvent.Name, etxEvent.GetPrototype(this.myEtxManifest.Provider));
                    
                    StringBuilder propertyBuilder = new StringBuilder();
                    StringBuilder measurementBuilder = new StringBuilder();
                    
                    bool firstProperty = true;
                    bool firstMeasurement = true;

                    int numEventUnimportantFields = numberOfArgumentsToEtw - numberOfArgumentsFromCaller;
                    foreach (EtwTemplateField field in etwEvent.TemplateObject.Datas.Skip(numEventUnimportantFields).Where(IsNotIgnoredXsapiField))
                    {
                        if (field.IsXsapiMeasurement())
                        {
                            if (firstMeasurement)
                            {
                                firstMeasurement = false;
                            }
                            else
                            {
                                measurementBuilder.Append(EventAddMeasurementDelimitersXsapi[(int)version]);
                            }

                            measurementBuilder.AppendFormat(EventAddMeasurementXsapi[(int)version], field.Name, field.GetXsapiParameterReference(version));
                        }
                        else
                        {
                            if (firstProperty)
                            {
                                firstProperty = false;
                            }
                            else
                            {
                                propertyBuilder.Append(EventAddPropertyDelimitersXsapi[(int)version]);
                            }

                            propertyBuilder.AppendFormat(EventAddPropertyXsapi[(int)version], field.Name, field.GetXsapiParameterReference(version));
                        }
                    }

                    streamWriter.Write(DeclareAndInitializePropertiesXsapi[(int)version], propertyBuilder.ToString());
                    streamWriter.Write(DeclareAndInitializeMeasurementsXsapi[(int)version], measurementBuilder.ToString());
                    streamWriter.Write(EventAPIFootersXsapi[(int)version], etxEvent.Name);
                }

                streamWriter.Write(FileFooter);
            }
        }
        #endregion

        private static HashSet<String> xsapiIgnoredFields = new HashSet<String>{ "UserId", "PlayerSessionId" };
        private static bool IsNotIgnoredXsapiField(EtwTemplateField field)
        {
            return !xsapiIgnoredFields.Contains(field.Name);
        }

            #region Private methods
            #region Events

            private string AddString(string providerName, string itemTypeName, string itemName, string text)
        {
            EtwString etwString = new EtwString();
            etwString.Id = providerName + "." + itemTypeName + "." + itemName + ".message";
            etwString.Value = text;

            if (this.Localization == null)
            {
                this.Localization = new EtwLocalization();
                this.Localization.Resources = new Collection<EtwResource>();
                EtwResource etwResource = new EtwResource();
                etwResource.Culture = "en-US";
                etwResource.StringTable = new Collection<EtwString>();
                this.Localization.Resources.Add(etwResource);
            }

            this.Localization.Resources[0].StringTable.Add(etwString);

            return "$(string." + etwString.Id + ")";
        }

        private void BuildEventMapping(EtwProvider etwProvider, StreamWriter stream)
        {
            const String EventNameMappingHeader = @"
// Event name mapping
//";

            const String EventNameMappingBody = "#define {0}_value {1}";

            stream.WriteLine(EventNameMappingHeader);
            for (int i = 0; i < this.myEtxManifest.Events.Count; i++)
            {
                EtwEvent etwEvent = etwProvider.Events[i];
                EtxEvent etxEvent = this.myEtxManifest.Events[i];
                stream.WriteLine(EventNameMappingBody, etxEvent.Name, etwEvent.Value);
            }
        }

        private void BuildEventDescriptor(EtwProvider etwProvider, StreamWriter stream)
        {
            const String EventBody = @"
    {{{{ {0}, {1}, {2}, {3}, {4}, {5}, 0x{6:x} }}, ""{9}"", ""0.{10}.{11}.{12}"", {14}_{9}_Fields, {13}, 0, EtxEventEnabledState_Undefined, EtxEventEnabledState_{7}, EtxPopulationSample_Undefined, {8}, EtxEventLatency_Undefined, {15}, EtxEventPriority_Undefined, {16} }}";

            const String EventBodyBareEtw = @"
    {{ {0}, {1}, {2}, {3}, {4}, {5}, 0x{6:x} }}";

            const String ProviderBody = @"}};

// Provider Descriptor for {2}
//
EXTERN_C __declspec(selectany) ETX_PROVIDER_DESCRIPTOR {2}Provider = {{""{2}"", {0}, {1}, (ETX_EVENT_DESCRIPTOR*)&{2}Events, 0, EtxProviderEnabledState_Undefined, EtxProviderEnabledState_{3}, 0, {4}, EtxProviderLatency_Undefined, {5}, EtxProviderPriority_Undefined, {6}}};
";

            const String ProviderBodyBareEtw = @"}};

// Provider Descriptor for {2}
//
EXTERN_C __declspec(selectany) const GUID {2}Provider = {0};
";

            for (int i = 0; i < this.myEtxManifest.Events.Count; i++)
            {
                UInt64 keywordsSum = 0;

                EtwEvent etwEvent = etwProvider.Events[i];
                EtxEvent etxEvent = this.myEtxManifest.Events[i];

                //Parse out keyords that are seperated by whitespace and add them together
                if (etwEvent.Keywords != null)
                {
                    string[] keywordsList = etwEvent.Keywords.Split(' ');
                    foreach (string keyword in keywordsList)
                    {
                        string numString = EtwKeyword.NameToValue<EtwKeyword>(keyword, etwProvider.Keywords);
                        ulong num;
                        if (numString.Length < 2 || numString[0] != '0' || numString[1] != 'x' || !ulong.TryParse(numString.Substring(2), NumberStyles.HexNumber, null, out num))
                        {
                            throw new DataException("Keywords must be a valid hex numberic value");
                        }

                        keywordsSum |= num;
                    }
                }

                string latencyValue;
                if ("RealTime".Equals(etxEvent.Latency))
                {
                    latencyValue = "EtxEventLatency_RealTime";
                }
                else if ("Normal".Equals(etxEvent.Latency))
                {
                    latencyValue = "EtxEventLatency_Normal";
                }
                else
                {
                    latencyValue = "EtxEventLatency_ProviderDefault";
                }

                string priorityValue;
                switch (etxEvent.Priority)
                {
                    case "Core":
                        priorityValue = "EtxEventPriority_Core";
                        break;
                    case "Critical":
                        priorityValue = "EtxEventPriority_Critical";
                        break;
                    case "Normal":
                        priorityValue = "EtxEventPriority_Normal";
                        break;
                    default:
                        priorityValue = "EtxEventPriority_ProviderDefault";
                        break;
                }

                string popSampleValue;
                if ("SystemDefault".Equals(etxEvent.PopulationSampleRate))
                {
                    popSampleValue = "EtxPopulationSample_UseSystemPopulationSample";
                }
                else
                {
                    popSampleValue = "EtxPopulationSample_UseProviderPopulationSample";
                    int value;
                    if (int.TryParse(etxEvent.PopulationSampleRate, out value) && value > 0 && value <= 100)
                    {
                        popSampleValue = etxEvent.PopulationSampleRate;
                    }
                }

                stream.Write(PlatformTarget.UseBareEtw ? EventBodyBareEtw : EventBody,
                    etwEvent.Value,
                    etwEvent.Version,
                    EtwChannel.NameToValue<EtwItem>(etwEvent.Channel, etwProvider.Channels),
                    EtwLevel.NameToValue<EtwLevel>(etwEvent.Level, etwProvider.Levels),
                    EtwOpcode.NameToValue<EtwOpcode>(etwEvent.Opcode, etwProvider.Opcodes),
                    EtwTask.NameToValue<EtwTask>(etwEvent.Task, etwProvider.Tasks),
                    keywordsSum,
                    etxEvent.UploadEnabled,
                    popSampleValue,
                    etxEvent.Name,
                    etxEvent.PartAc.Version,
                    etxEvent.PartB != null ? (etxEvent.PartB.Abbreviation + "-" + etxEvent.PartB.Version) : "0",
                    etxEvent.PartC != null ? etxEvent.PartC.Version : "0",
                    etwEvent.TemplateObject.Datas.Count,
                    this.myEtxManifest.Provider.Name,
                    latencyValue, priorityValue);

                if (i != this.myEtxManifest.Events.Count - 1)
                {
                    stream.Write(",");
                }
            }

            String defPopSampleValue = "EtxPopulationSample_UseSystemPopulationSample";
            int defVal;
            if (int.TryParse(this.myEtxManifest.DefaultSettings.PopulationSampleRate, out defVal) && defVal > 0 && defVal <= 100)
            {
                defPopSampleValue = this.myEtxManifest.DefaultSettings.PopulationSampleRate;
            }

            stream.Write(PlatformTarget.UseBareEtw ? ProviderBodyBareEtw : ProviderBody,
                new Guid(this.myEtxManifest.Provider.Guid).ToString("X"),
                this.myEtxManifest.Events.Count,
                this.myEtxManifest.Provider.Name,
                this.myEtxManifest.DefaultSettings.UploadEnabled,
                defPopSampleValue,
                this.myEtxManifest.DefaultSettings.Latency == "RealTime" ? "EtxProviderLatency_RealTime" : "EtxProviderLatency_Normal",
                this.myEtxManifest.DefaultSettings.Priority == "Critical" ? "EtxProviderPriority_Critical" : "EtxProviderPriority_Normal");
        }

        #endregion

        #endregion

        #region Private Const Strings

        #region Common

        private String[] FileHeadersXsapi = new string[] 
        { 
            //XSAPI_CPP
            #region XSAPI C++

            @"
//**********************************************************************`
//* This is an include file generated by EtwPlusTool.                  *`
//*                                                                    *`
//* Copyright (c) Microsoft Corporation. All Rights Reserved.          *`
//**********************************************************************`
#pragma once
#pragma pack(push, 16)

// defines web::json (provided by casablanca)
#include ""xsapi/services.h""

__inline
std::wstring __eventvalue_StringFromGuid(LPCGUID guid)
{
    if (guid == nullptr)
    {
        return std::wstring();
    }

    WCHAR wszGuid[50];
    ::StringFromGUID2(*guid, wszGuid, ARRAYSIZE(wszGuid));

    // Remove the { }
    std::wstring strGuid(wszGuid, 1, 36);

    return strGuid;
}
",
            #endregion

            //XSAPI_WinRT
            #region XSAPI C++/CX

            @"
//**********************************************************************`
//* This is an include file generated by EtwPlusTool.                  *`
//*                                                                    *`
//* Copyright (c) Microsoft Corporation. All Rights Reserved.          *`
//**********************************************************************`
#pragma once
#pragma pack(push, 16)

__inline
Platform::String^ __eventvalue_StringFromGuid(LPCGUID guid)
{
    if (guid == nullptr)
    {
        return ref new Platform::String();
    }

    WCHAR wszGuid[50];
    ::StringFromGUID2(*guid, wszGuid, ARRAYSIZE(wszGuid));

    // Remove the { }
    Platform::String^ strGuid = ref new Platform::String(&wszGuid[1], 36);

    return strGuid;
}
",

            #endregion

            //XSAPI_C
            #region XSAPI C

            @"
//**********************************************************************`
//* This is an include file generated by EtwPlusTool.                  *`
//*                                                                    *`
//* Copyright (c) Microsoft Corporation. All Rights Reserved.          *`
//**********************************************************************`
#pragma once
#pragma pack(push, 16)

__inline
std::string __eventvalue_StringFromGuid(LPCGUID guid)
{
    if (guid == nullptr)
    {
        return std::string();
    }

    WCHAR wszGuid[50];
    ::StringFromGUID2(*guid, wszGuid, ARRAYSIZE(wszGuid));

    char aszGuid[50];
    ::WideCharToMultiByte(CP_UTF8, 0, wszGuid, -1, aszGuid, 50, nullptr, nullptr);

    // Remove the { }
    std::string strGuid(aszGuid, 1, 36);

    return strGuid;
}

__inline
std::string __eventvalue_StringFromWString(PCWSTR wstr)
{
    if(wstr == nullptr)
    {
        return std::string();
    }

    size_t cchOutStr = ::WideCharToMultiByte(CP_UTF8, 0, wstr, -1, nullptr, 0, nullptr, nullptr);
    std::string out(cchOutStr - 1, '\0');
    ::WideCharToMultiByte(CP_UTF8, 0, wstr, -1, &out[0], cchOutStr, nullptr, nullptr);

    return out;
}
",
            #endregion
        };

        private String[] EventDefinitionPrefixesXsapi = new string[] 
        {
            //XSAPI_CPP
            #region XSAPI C++

            @"
// This is defined by the consuming application and initialized after successful user sign in
extern std::shared_ptr<xbox::services::xbox_live_context> __xsapi_XboxLiveContext;


#if defined(__cplusplus)
extern ""C"" {
#endif
",
            #endregion

            //XSAPI_WinRT
            #region XSAPI C++/CX

            @"
// This is defined by the consuming application and initialized after successful user sign in
extern Microsoft::Xbox::Services::XboxLiveContext^ __xsapi_XboxLiveContext;

#if defined(__cplusplus)
extern ""C"" {
#endif
",
            #endregion

            //XSAPI_C
            #region XSAPI C

            @"
// This is defined by the consuming application and initialized after successful user sign in
extern XblContextHandle __xsapi_XboxLiveContext;

#if defined(__cplusplus)
extern ""C"" {
#endif
",

            #endregion
        };

        private string[] EventApiHeadersXsapi = new string[] 
        {
            //XSAPI_CPP
            #region XSAPI C++

            @"
// Entry point to log the event {0}
//
__inline
ULONG
{1}
{{
    std::shared_ptr<xbox::services::xbox_live_context> tempContext = __xsapi_XboxLiveContext;
    if (!tempContext) return ERROR_NOT_LOGGED_ON;
",
            #endregion

            //XSAPI_WinRT
            #region XSAPI C++/CX

            @"
// Entry point to log the event {0}
//
__inline
ULONG
{1}
{{
    Microsoft::Xbox::Services::XboxLiveContext^ tempContext = __xsapi_XboxLiveContext;
    if (!tempContext) return ERROR_NOT_LOGGED_ON;
    ULONG result = S_OK;
    try
    {{
",
            #endregion

            //XSAPI_C
            #region XSAPI C

            @"
// Entry point to log the event {0}
//
__inline
ULONG
{1}
{{
    if (!__xsapi_XboxLiveContext) return ERROR_NOT_LOGGED_ON;
",
            #endregion
        };

        private string[] DeclareAndInitializePropertiesXsapi = new string[]
        {
            // XSAPI_CPP
            #region XSAPI C++

            @"
    web::json::value properties = web::json::value::object();{0}
",
            #endregion

            // XSAPI_WinRT
            #region XSAPI C++/CX

            @"
        Windows::Foundation::Collections::PropertySet^ properties = ref new Windows::Foundation::Collections::PropertySet();{0}
",
            #endregion

            // XSAPI_C
            #region XSAPI C

            @"
    std::stringstream properties;
    properties << ""{{"";{0}",
            #endregion
        };

        private string[] DeclareAndInitializeMeasurementsXsapi = new string[] 
        {
            // XSAPI_CPP
            #region XSAPI C++

            @"
    web::json::value measurements = web::json::value::object();{0}
",
            #endregion
            
            // XSAPI_WinRT
            #region XSAPI C++/CX

            @"
        Windows::Foundation::Collections::PropertySet^ measurements = ref new Windows::Foundation::Collections::PropertySet();{0}
",
            #endregion

            // XSAPI_C
            #region XSAPI C

            @"
    properties << ""}}"";

    std::stringstream measurements;
    measurements << ""{{"";{0}",
            #endregion
        };

        private string[] EventAddPropertyXsapi = new string[] 
        {
            // XSAPI_CPP
            #region XSAPI C++

            @"
    properties[L""{0}""] = web::json::value({1});",
            #endregion
            
            // XSAPI_WinRT
            #region XSAPI C++/CX

            @"
        properties->Insert(L""{0}"", {1});",
            #endregion
            
            // XSAPI_C
            #region XSAPI C

            @"
    properties << ""\""{0}\"":"" << {1};",
            #endregion
        };

        private string[] EventAddPropertyDelimitersXsapi = new string[] 
        {
            // XSAPI_CPP
            #region XSAPI C++
            "",
            #endregion
            
            // XSAPI_WinRT
            #region XSAPI C++/CX
            "",
            #endregion
            
            // XSAPI_C
            #region XSAPI C
            @"
    properties << "", "";",
            #endregion
        };

        private string[] EventAddMeasurementXsapi = new string[] 
        {
            // XSAPI_CPP
            #region XSAPI C++

            @"
    measurements[L""{0}""] = web::json::value({1});",
            #endregion
            
            // XSAPI_WinRT
            #region XSAPI C++/CX

            @"
        measurements->Insert(L""{0}"", {1});",
            #endregion

            // XSAPI_C
            #region XSAPI C

            @"
    measurements << ""\""{0}\"":"" << {1};",
            #endregion
        };

        private string[] EventAddMeasurementDelimitersXsapi = new string[] 
        {
            // XSAPI_CPP
            #region XSAPI C++
            "",
            #endregion
            
            // XSAPI_WinRT
            #region XSAPI C++/CX
            "",
            #endregion
            
            // XSAPI_C
            #region XSAPI C
            @"
    measurements << "", "";",
            #endregion
        };

        private String[] EventAPIFootersXsapi = new string[]
        {
            // XSAPI_CPP
            #region XSAPI C++
            @"
    xbox::services::xbox_live_result<void> result = tempContext->events_service().write_in_game_event(L""{0}"", properties, measurements);

    return result.err().value();
}}",
            #endregion

            // XSAPI_WinRT
            #region XSAPI C++/CX
            @"
        tempContext->EventsService->WriteInGameEvent(L""{0}"", properties, measurements);
    }}
    catch (Platform::Exception^ e)
    {{
        result = e->HResult;
    }}

    return result;

}}",
            #endregion

            // XSAPI_C
            #region XSAPI C
            @"
    measurements << ""}}"";

    HRESULT hr = XblEventsWriteInGameEvent(__xsapi_XboxLiveContext, ""{0}"", properties.str().c_str(), measurements.str().c_str());

    return hr;
}}",
            #endregion
        };

        // Defines
        private const String EventEnabledAPI = @"
#define EventEnabled{0}() (TRUE)
";

        // Event descriptor array
        private const String EventArrayHeader = @"
// Event Descriptor array
//
EXTERN_C __declspec(selectany) {2} {0}Events[{1}] =  {{";

        // Registration through ETW+
        private const String RegisterUnregisterBody = @"
// ETW handle for {0}
//
EXTERN_C __declspec(selectany) REGHANDLE {0}Handle = (REGHANDLE)0;

/*++

Routine Description:

    Register the provider with ETW+.

Arguments:
    
    None

Remarks:

    ERROR_SUCCESS if success or if the provider was already registered. 
    Otherwise, an error code.

--*/
#define EventRegister{0}() EtxRegister(&{0}Provider, &{0}Handle)

/*++

Routine Description:

    Unregister the provider from ETW+.

Arguments:
            None
Remarks:
    ERROR_SUCCESS if success or if the provider was not registered. 
    Otherwise, an error code.
--*/
#define EventUnregister{0}() EtxUnregister(&{0}Provider, &{0}Handle)
";

        // Registration through bare ETW
        private const String RegisterUnregisterBodyBareEtw = @"
// ETW handle for {0}
//
EXTERN_C __declspec(selectany) REGHANDLE {0}Handle = (REGHANDLE)0;

/*++

Routine Description:

    Register the provider with ETW.

Arguments:
    
    None

Remarks:

    ERROR_SUCCESS if success or if the provider was already registered. 
    Otherwise, an error code.

--*/
#define EventRegister{0}() {1}Register(&{0}Provider, NULL, NULL, &{0}Handle)

/*++

Routine Description:

    Unregister the provider from ETW.

Arguments:
            None
Remarks:
    ERROR_SUCCESS if success or if the provider was not registered. 
    Otherwise, an error code.
--*/
#define EventUnregister{0}() {1}Unregister({0}Handle)
";

        // Event entry points, common fields version 3
        private const String EventAPIHeader_v3 = @"
// Entry point to log the event {0}
//
__inline
ULONG
{1}
{{
#define ARGUMENT_COUNT_{3}_{0} {2}

    EVENT_DATA_DESCRIPTOR EventData[ARGUMENT_COUNT_{3}_{0}];

    EtxFillCommonFields_v{4}(&EventData[0]);

";

        // Event entry points, common fields version 4 and later
        private const String EventAPIHeader_v4 = @"
// Entry point to log the event {0}
//
__inline
ULONG
{1}
{{
#define ARGUMENT_COUNT_{3}_{0} {2}

    EVENT_DATA_DESCRIPTOR EventData[ARGUMENT_COUNT_{3}_{0}];
    UINT8 scratch[{6}];

    EtxFillCommonFields_v{4}(&EventData[0], scratch, {6});

";

        // Both
        private const String FileFooter = @"
#if defined(__cplusplus)
};
#endif

#pragma pack(pop)
";

        // User
        private const String EventAPIFooterUserMode =
@"
    return EtxEventWrite(&{0}Events[{2}], &{0}Provider, {0}Handle, ARGUMENT_COUNT_{0}_{1}, EventData);
}}";

        // User, bare ETW
        private const String EventAPIFooterBareEtwUserMode =
@"
    return EventWrite({0}Handle, &{0}Events[{2}], ARGUMENT_COUNT_{0}_{1}, EventData);
}}";

        // Kernel
        private const String EventAPIFooterKernelMode =
@"
    return EtwWrite({0}Handle, &{0}Events[{2}]{3}, NULL, ARGUMENT_COUNT_{0}_{1}, EventData);
}}";

        #endregion

        #endregion
    }
}
