// Stand-in server for the remote services that XboxServicesClient calls; see ServicesStub.cs.
// Usage: dotnet run --project stubs/XboxServicesStub -- --urls http://127.0.0.1:5080 [--sandboxes A,B] [--catalog file.json]
XboxServicesStub.ServicesStub.Build(args).Run();
