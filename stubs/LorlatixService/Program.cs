// Stands in for the hosted search/recommendations/tracking service.
// Start: dotnet run --project stubs/LorlatixService -- --urls http://localhost:5087 --engine en-us:<apiKey>:<trackingKey>
LorlatixService.ServiceApp.Create(args).Run();
