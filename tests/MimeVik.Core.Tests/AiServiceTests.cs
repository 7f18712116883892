/*
 * Runs AiService against AiProviderStub on a free local port, with a settings file written per
 * test that points both provider endpoints at the stub. Each test saves or forgets a key through
 * the service, then checks either the stub's reply, which names the files in the diff, or the
 * error the service raises. Dispose closes the listener first, which ends the stub's accept loop,
 * then disposes _git.
 */
using System.Net;
using System.Net.Sockets;
using MimeVik.Core.AI;
using MimeVik.Core.Settings;
using MimeVik.Stubs.AiProvider;

namespace MimeVik.Core.Tests;

/// <summary>AiService with a real settings file and git's credential store, against the stand-in in stubs/.</summary>
public sealed class AiServiceTests : IDisposable
{
    private const string Key = "sk-local-test";
    /// <summary>
    /// Two file headers, so the stub's summary, built from the text after the last " b/" on each
    /// diff --git line, is "chore: update src/app.cs, README.md".
    /// </summary>
    private const string Diff =
        "diff --git a/src/app.cs b/src/app.cs\n--- a/src/app.cs\n+++ b/src/app.cs\n@@ -1 +1 @@\n-old\n+new\n" +
        "diff --git a/README.md b/README.md\n--- a/README.md\n+++ b/README.md\n@@ -1 +1 @@\n-a\n+b\n";

    private readonly TempGit _git = new();
    private readonly int _port;
    private readonly HttpListener _stub;

    public AiServiceTests()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped so the stub can
        // bind that same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _stub = AiProviderStub.Start(_port, Key);
    }

    public void Dispose()
    {
        _stub.Close();
        _git.Dispose();
    }

    private AiService Service(AiProvider provider)
    {
        var path = Path.Combine(_git.Dir, "settings.json");
        // Keys are camelCase, which the settings reader accepts without regard to case; the
        // provider goes in by its enum name.
        File.WriteAllText(path, $$"""
            { "aiProvider": "{{provider}}",
              "anthropicEndpoint": "http://127.0.0.1:{{_port}}/v1/messages",
              "openAiEndpoint": "http://127.0.0.1:{{_port}}/v1/chat/completions" }
            """);
        return new AiService(new SettingsStore(path));
    }

    [Theory]
    [InlineData(AiProvider.Anthropic)]
    [InlineData(AiProvider.OpenAI)]
    public async Task WritesACommitMessageWithTheSavedKey(AiProvider provider)
    {
        var ai = Service(provider);
        // The key carries spaces and a newline, and the stub compares its header with the exact
        // key, so the expected reply holds only if the service trims it.
        await ai.SaveKeyAsync(provider, $"  {Key}\n");

        Assert.True(await ai.HasKeyAsync());
        Assert.Equal("chore: update src/app.cs, README.md", await ai.GenerateCommitMessageAsync(Diff));
    }

    [Fact]
    public async Task ExplainsACommit()
    {
        var ai = Service(AiProvider.Anthropic);
        await ai.SaveKeyAsync(AiProvider.Anthropic, Key);

        Assert.Equal("chore: update src/app.cs, README.md", await ai.ExplainCommitAsync("Update the app", Diff));
    }

    [Fact]
    public async Task AForgottenKeyOrNoProviderStopsBeforeAnyRequest()
    {
        var ai = Service(AiProvider.OpenAI);
        await ai.SaveKeyAsync(AiProvider.OpenAI, Key);
        await ai.ForgetKeyAsync(AiProvider.OpenAI);

        Assert.False(await ai.HasKeyAsync());
        var noKey = await Assert.ThrowsAsync<InvalidOperationException>(() => ai.GenerateCommitMessageAsync(Diff));
        Assert.StartsWith("Add your API key", noKey.Message);

        // A settings path with no file gives the defaults, for which the service must refuse
        // because no provider is chosen.
        var off = new AiService(new SettingsStore(Path.Combine(_git.Dir, "missing.json")));
        var noProvider = await Assert.ThrowsAsync<InvalidOperationException>(() => off.GenerateCommitMessageAsync(Diff));
        Assert.StartsWith("Choose an AI provider", noProvider.Message);
    }

    [Fact]
    public async Task AWrongKeySurfacesTheProvidersError()
    {
        var ai = Service(AiProvider.OpenAI);
        await ai.SaveKeyAsync(AiProvider.OpenAI, "sk-wrong");

        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => ai.GenerateCommitMessageAsync(Diff));
        // The stub answers 401 with error.message "Invalid API key.", and the service must put
        // both the status and that text in its exception.
        Assert.Equal("The AI provider answered 401: Invalid API key.", e.Message);
    }
}
