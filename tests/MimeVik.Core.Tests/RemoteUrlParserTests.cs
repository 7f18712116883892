using MimeVik.Core.Hosting;

namespace MimeVik.Core.Tests;

public sealed class RemoteUrlParserTests
{
    private static readonly RemoteLocation Azure = new("dev.azure.com", "org", "site", ProviderKind.AzureDevOps) { Project = "Web" };

    [Fact]
    public void ParsesEachRemoteFormIntoItsLocation()
    {
        Assert.Equal(new RemoteLocation("github.com", "octo", "app", ProviderKind.GitHub),
            RemoteUrlParser.Parse("https://user:token@GitHub.com:443/octo/app.git/"));
        Assert.Equal(new RemoteLocation("gitlab.com", "group/sub", "app", ProviderKind.GitLab),
            RemoteUrlParser.Parse(" git@gitlab.com:group/sub/app.git "));
        Assert.Equal(Azure, RemoteUrlParser.Parse("https://org@dev.azure.com/org/Web/_git/site"));
        Assert.Equal(Azure, RemoteUrlParser.Parse("git@ssh.dev.azure.com:v3/org/Web/site"));
        Assert.Equal(Azure, RemoteUrlParser.Parse("https://org.visualstudio.com/DefaultCollection/Web/_git/site"));
        Assert.Equal(new RemoteLocation("git.corp.example", "team", "app", ProviderKind.Gitea),
            RemoteUrlParser.Parse("ssh://git@git.corp.example:2222/team/app",
                [new Account { Host = "GIT.corp.example", Provider = ProviderKind.Gitea }]));
    }

    [Fact]
    public void ParseRejectsWhatNamesNoRepository()
    {
        Assert.Null(RemoteUrlParser.Parse(" "));
        Assert.Null(RemoteUrlParser.Parse(@"C:\work\repo"));
        Assert.Null(RemoteUrlParser.Parse("https://github.com/octo"));
        Assert.Null(RemoteUrlParser.Parse("https://dev.azure.com/org/_git/site"));
        Assert.Null(RemoteUrlParser.Parse("https://org.visualstudio.com/_git"));
    }

    [Fact]
    public void DetectTakesKnownHostsThenAccountsThenTheHostsName()
    {
        Account[] accounts = [new() { Host = "gitlab.corp.example", Provider = ProviderKind.GitHubEnterprise },
                              new() { Host = "github.com", Provider = ProviderKind.Generic }];

        Assert.Equal(ProviderKind.GitHub, RemoteUrlParser.Detect("GITHUB.COM", accounts));
        Assert.Equal(ProviderKind.GitHubEnterprise, RemoteUrlParser.Detect("gitlab.corp.example", accounts));
        Assert.Equal(ProviderKind.GitLab, RemoteUrlParser.Detect("gitlab.corp.example"));
        Assert.Equal(ProviderKind.GitHubEnterprise, RemoteUrlParser.Detect("github.corp.example"));
        Assert.Equal(ProviderKind.Gitea, RemoteUrlParser.Detect("forgejo.example"));
        Assert.Equal(ProviderKind.Bitbucket, RemoteUrlParser.Detect("altssh.bitbucket.org"));
        Assert.Equal(ProviderKind.Generic, RemoteUrlParser.Detect("example.com"));
    }

    [Fact]
    public void ReadsTheHostUserAndCredentialHostOfARemote()
    {
        Assert.Equal("host.example", RemoteUrlParser.HostOf("https://me@Host.Example:8443/x"));
        Assert.Equal("host.example", RemoteUrlParser.HostOf("git@host.example:x/y"));
        Assert.Null(RemoteUrlParser.HostOf(""));

        Assert.Equal("me", RemoteUrlParser.UserOf("https://me:secret@host/x"));
        Assert.Equal("a@b", RemoteUrlParser.UserOf("https://a%40b@host/x"));
        Assert.Null(RemoteUrlParser.UserOf("https://@host/x"));
        Assert.Null(RemoteUrlParser.UserOf("https://host/x@y"));
        Assert.Null(RemoteUrlParser.UserOf("git@host:x/y"));

        Assert.True(RemoteUrlParser.IsHttps("HTTP://host/x"));
        Assert.False(RemoteUrlParser.IsHttps("ssh://host/x"));

        Assert.Equal("github.com", RemoteUrlParser.CredentialHost("ssh.github.com"));
        Assert.Equal("dev.azure.com", RemoteUrlParser.CredentialHost("vs-ssh.visualstudio.com"));
        Assert.Equal("host.example", RemoteUrlParser.CredentialHost("Host.Example"));
    }
}
