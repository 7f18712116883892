// STAND-IN: a small local replacement for the Anthropic Messages API and the OpenAI Chat Completions
// API, for trying the AI layer and testing it on a machine that can't reach either service. It listens
// on 127.0.0.1 only, checks the API key the way each service takes it, and works its reply out from
// the request: a summary line that names the files the diff in the user message touches.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace MimeVik.Stubs.AiProvider;

public static class AiProviderStub
{
    /// <summary><c>dotnet run --project stubs/AiProvider -- &lt;port&gt; &lt;api key&gt;</c></summary>
    public static void Main(string[] args)
    {
        using var listener = Start(int.Parse(args[0]), args[1]);
        Console.WriteLine($"AI provider stand-in listening on http://127.0.0.1:{args[0]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Answers on 127.0.0.1:<paramref name="port"/> in the background until the listener is closed.</summary>
    public static HttpListener Start(int port, string apiKey)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { return; }
                try { await AnswerAsync(context, apiKey); }
                catch (System.Text.Json.JsonException) { context.Response.StatusCode = 400; context.Response.Close(); }
            }
        });
        return listener;
    }

    private static async Task AnswerAsync(HttpListenerContext context, string apiKey)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath;
        var anthropic = path == "/v1/messages";
        (int status, JsonNode body) answer;
        if (request.HttpMethod != "POST" || !(anthropic || path == "/v1/chat/completions"))
            answer = (404, Error($"No endpoint {request.HttpMethod} {path}."));
        else if ((anthropic ? request.Headers["x-api-key"] : request.Headers["Authorization"])
                 != (anthropic ? apiKey : "Bearer " + apiKey))
            answer = (401, Error("Invalid API key."));
        else
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var json = JsonNode.Parse(await reader.ReadToEndAsync());
            var user = json?["messages"]?.AsArray().LastOrDefault(m => m?["role"]?.ToString() == "user");
            var text = Summarize(user?["content"]?.ToString() ?? "");
            answer = (200, anthropic
                ? new JsonObject { ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }) }
                : new JsonObject { ["choices"] = new JsonArray(new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = text } }) });
        }

        var bytes = Encoding.UTF8.GetBytes(answer.body.ToJsonString());
        context.Response.StatusCode = answer.status;
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    private static JsonObject Error(string message) =>
        new() { ["error"] = new JsonObject { ["message"] = message } };

    /// <summary>One summary line naming each file that a <c>diff --git a/x b/x</c> header in the text names.</summary>
    private static string Summarize(string text)
    {
        var files = text.Split('\n')
            .Where(l => l.StartsWith("diff --git ", StringComparison.Ordinal) && l.Contains(" b/"))
            .Select(l => l[(l.LastIndexOf(" b/", StringComparison.Ordinal) + 3)..].TrimEnd('\r'))
            .Distinct()
            .ToList();
        return files.Count == 0 ? "chore: no changed files found in the diff" : "chore: update " + string.Join(", ", files);
    }
}
