// Stand-in for the trading service's HTTP API (see StandInServer.cs).
StandIn.StandInServer.Build(args).Run();
