// Stand-in for the company WebApi server: start it with
// dotnet run --project stubs/WebApi -- --urls http://127.0.0.1:5080
Zalmezo.WebApi.WebApiServer.Build(args).Run();
