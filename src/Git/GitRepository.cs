using System.ComponentModel;
using System.Diagnostics;

namespace MimeVik.Core.Git;

/// <summary>
/// One repository folder, worked on through the <c>git</c> executable. Git never waits on a prompt:
/// its standard input is closed (or holds only what a command is given), terminal prompts are off, and
/// no command here opens an editor.
/// </summary>
public sealed class GitRepository
{
    private readonly string _path;
    public GitRepository(string path) => _path = path;

    /// <summary>The value of a config key as git resolves it, or null when the key is unset.</summary>
    public async Task<string?> GetConfigAsync(string key, CancellationToken ct = default) =>
        (await RunCheckedAsync(_path, ["config", "--get", key], ct, nullOnExitOne: true).ConfigureAwait(false))?.TrimEnd('\r', '\n');

    /// <summary>Sets a config key in the repository's config, or in the user's global one.</summary>
    public Task SetConfigAsync(string key, string value, bool global, CancellationToken ct = default) =>
        RunCheckedAsync(_path, global ? ["config", "--global", key, value] : ["config", key, value], ct);

    /// <summary>The object id that <paramref name="rev"/> names, or null when it doesn't resolve.</summary>
    public async Task<string?> ResolveAsync(string rev, CancellationToken ct = default) =>
        (await RunCheckedAsync(_path, ["rev-parse", "--verify", "--quiet", rev], ct, nullOnExitOne: true).ConfigureAwait(false))?.Trim();

    /// <summary>Creates a branch at <paramref name="startPoint"/>, and switches to it when asked.</summary>
    public Task CreateBranchAsync(string name, string startPoint, bool checkout, CancellationToken ct = default) =>
        RunCheckedAsync(_path, checkout ? ["switch", "-c", name, startPoint] : ["branch", name, startPoint], ct);

    public Task SwitchAsync(string branch, CancellationToken ct = default) =>
        RunCheckedAsync(_path, ["switch", branch], ct);

    /// <summary>
    /// Merges <paramref name="branch"/> into the current branch with git's default message. A merge
    /// that stops on conflicts returns <see cref="OperationOutcome.Conflicts"/> instead of throwing.
    /// </summary>
    public async Task<OperationOutcome> MergeAsync(string branch, bool noFastForward = false, CancellationToken ct = default)
    {
        string[] args = noFastForward ? ["merge", "--no-edit", "--no-ff", branch] : ["merge", "--no-edit", branch];
        var (code, output, error) = await RunAsync(_path, args, ct: ct).ConfigureAwait(false);
        if (code == 0) return OperationOutcome.Ok(output + error);
        var failure = new GitCommandException(args, code, output + error);
        return failure.IsConflict ? OperationOutcome.Conflicts(failure.GitOutput) : throw failure;
    }

    /// <summary>Creates an annotated tag on <paramref name="target"/>.</summary>
    public Task CreateTagAsync(string name, string target, string message, CancellationToken ct = default) =>
        RunCheckedAsync(_path, ["tag", "-a", name, target, "-m", message], ct);

    /// <summary>Deletes a local branch; without <paramref name="force"/> git refuses an unmerged one.</summary>
    public Task DeleteBranchAsync(string name, bool force, CancellationToken ct = default) =>
        RunCheckedAsync(_path, ["branch", force ? "-D" : "-d", name], ct);

    /// <summary>
    /// Runs git as <see cref="RunAsync"/> does and returns its standard output. A non-zero exit throws,
    /// except that with <paramref name="nullOnExitOne"/> exit code 1, git's answer for an unset config
    /// key or a rev that doesn't resolve, gives null.
    /// </summary>
    internal static async Task<string?> RunCheckedAsync(string? workingDirectory, string[] args, CancellationToken ct,
        string? input = null, bool nullOnExitOne = false)
    {
        var (code, output, error) = await RunAsync(workingDirectory, args, input, ct: ct).ConfigureAwait(false);
        if (code == 1 && nullOnExitOne) return null;
        return code == 0 ? output : throw new GitCommandException(args, code, output + error);
    }

    /// <summary>
    /// Runs git with <paramref name="args"/> in <paramref name="workingDirectory"/> (the current
    /// folder when null), writes <paramref name="input"/> to its standard input, and returns its exit
    /// code with what it wrote to each stream. Unless <paramref name="interactive"/>, no askpass
    /// program and no credential helper may ask the user anything either.
    /// </summary>
    internal static async Task<(int ExitCode, string Output, string Error)> RunAsync(
        string? workingDirectory, IReadOnlyList<string> args, string? input = null, bool interactive = false,
        CancellationToken ct = default)
    {
        var start = new ProcessStartInfo("git")
        {
            WorkingDirectory = workingDirectory ?? "",
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        if (!interactive)
        {
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add("credential.interactive=false");
            start.Environment["GIT_ASKPASS"] = "";
            start.Environment["SSH_ASKPASS"] = "";
        }
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["GIT_TERMINAL_PROMPT"] = "0";

        Process process;
        try
        {
            process = Process.Start(start)!;
        }
        catch (Win32Exception e)
        {
            throw new GitNotFoundException($"Git couldn't be started: {e.Message}", e);
        }

        using (process)
        {
            var output = process.StandardOutput.ReadToEndAsync(ct);
            var error = process.StandardError.ReadToEndAsync(ct);
            if (input is not null) await process.StandardInput.WriteAsync(input.AsMemory(), ct).ConfigureAwait(false);
            process.StandardInput.Close();
            try
            {
                await process.WaitForExitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                process.Kill(entireProcessTree: true);
                throw;
            }
            return (process.ExitCode, await output.ConfigureAwait(false), await error.ConfigureAwait(false));
        }
    }
}
