// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Start: dotnet run --project stubs/ApiStandIn --urls http://127.0.0.1:5080
ApiStandIn.StandIn.Build(args).Run();
