// Starts a git-flow feature branch in a repository, setting git-flow up first when it isn't yet.
// dotnet run --project examples/Quickstart -- <repository> <feature> [main branch, default main]
using MimeVik.Core.Git;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Quickstart <repository> <feature> [main branch]");
    return 2;
}

var flow = new GitFlow(new GitRepository(args[0]));
try
{
    var config = await flow.GetConfigAsync();
    if (config is null)
    {
        config = GitFlowConfig.Default(args.Length > 2 ? args[2] : "main");
        await flow.InitAsync(config);
    }
    Console.WriteLine(await flow.StartAsync(config, FlowKind.Feature, args[1]));
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    if (e is GitCommandException { FriendlyHint: { } hint }) Console.Error.WriteLine(hint);
    return 1;
}
