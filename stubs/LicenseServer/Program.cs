// Stands in for the licence vendor's SOAP service (LicenseOptions:SoapEndpoint). Start:
//   dotnet run --project stubs/LicenseServer -- --LicenseServer:Port=5080
// then point LicenseOptions:SoapEndpoint at http://127.0.0.1:5080/be06service.asmx.
LicenseServer.RefusingLicenseServer.Build(args).Run();
