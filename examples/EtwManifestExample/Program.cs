// Turns an event manifest (.etx) into an instrumentation manifest, the ETW+ header and the three
// XSAPI headers.
// Usage: dotnet run --project examples/EtwManifestExample -- <manifest.etx> <output folder>
using System;
using System.IO;
using System.Linq;
using Microsoft.Xbox.CommonSchema.Library.Manifest;
using Microsoft.Xbox.EtwPlus.Etw;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: EtwManifestExample <manifest.etx> <output folder>");
    return 2;
}

EtxManifest etxManifest = EtxManifest.Deserialize(args[0]);
string[] errors = etxManifest.Validate().ToArray();
if (errors.Length > 0)
{
    Array.ForEach(errors, Console.Error.WriteLine);
    return 1;
}

Directory.CreateDirectory(args[1]);
string name = etxManifest.Provider.Name;
var etwManifest = new EtwManifest(etxManifest, name, name + ".dll", name + ".dll", true);

string Output(string fileName)
{
    string path = Path.Combine(args[1], fileName);
    Console.WriteLine("wrote " + path);
    return path;
}

etwManifest.Serialize(Output(name + ".man"));
etwManifest.CodeGenEtw(Output(name + "Etw.h"));
etwManifest.CodeGenXsapi(Output(name + "Xsapi.h"), EtwManifest.XSAPI_Ver.XSAPI_CPP);
etwManifest.CodeGenXsapi(Output(name + "XsapiCx.h"), EtwManifest.XSAPI_Ver.XSAPI_WinRT);
etwManifest.CodeGenXsapi(Output(name + "XsapiC.h"), EtwManifest.XSAPI_Ver.XSAPI_C);
return 0;
