// Starts the stand-in for the Frontify GraphQL API; see StandInServer.
await FrontifyApi.StandInServer.Build(args).RunAsync();
