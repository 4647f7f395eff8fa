// Stand-in for the FlipTwelve game server, see GameServer.
FlipTwelve.Server.GameServer.Build(args).Run();
