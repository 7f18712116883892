namespace MimeVik.Core.Git;

/// <summary>
/// A git-flow configuration: which branch is main, which is the integration branch, and the naming
/// prefix used for each kind of branch. Stored in the repository's <c>gitflow.*</c> git config, so two
/// people (or this tool and CLI git-flow) agree on the layout of a shared repository.
/// </summary>
/// <param name="Main">The production branch. Release and hotfix branches land here and are tagged.</param>
/// <param name="Develop">The integration branch. Feature and release branches merge back here.</param>
/// <param name="FeaturePrefix">Prefix for new feature branches, including the separator (e.g. <c>feature/</c>).</param>
/// <param name="ReleasePrefix">Prefix for release branches (e.g. <c>release/</c>).</param>
/// <param name="HotfixPrefix">Prefix for hotfix branches (e.g. <c>hotfix/</c>).</param>
/// <param name="TagPrefix">Prefix prepended when a release is tagged, e.g. <c>v</c> turns 1.4 into <c>v1.4</c>.</param>
public sealed record GitFlowConfig(
    string Main,
    string Develop,
    string FeaturePrefix,
    string ReleasePrefix,
    string HotfixPrefix,
    string TagPrefix)
{
    /// <summary>The defaults used when initialising a repository that has no flow configured yet.</summary>
    public static GitFlowConfig Default(string main) =>
        new(main, "develop", "feature/", "release/", "hotfix/", "");

    /// <summary>
    /// Any kind other than Feature or Release falls through to the hotfix prefix.
    /// </summary>
    public string PrefixFor(FlowKind k) => k switch
    {
        FlowKind.Feature => FeaturePrefix,
        FlowKind.Release => ReleasePrefix,
        _ => HotfixPrefix,
    };

    /// <summary>If <paramref name="branch"/> looks like a git-flow branch, which kind and what name it carries.</summary>
    public (FlowKind Kind, string Name)? Classify(string branch)
    {
        // Order decides ties: with "f/" and "f/x/", "f/x/y" classifies under whichever kind comes
        // first here.
        foreach (var k in new[] { FlowKind.Feature, FlowKind.Release, FlowKind.Hotfix })
        {
            var p = PrefixFor(k);
            // An empty prefix never matches, and a branch equal to the bare prefix is skipped so
            // the name is never empty.
            if (p.Length > 0 && branch.StartsWith(p, StringComparison.Ordinal) && branch.Length > p.Length)
                return (k, branch[p.Length..]);
        }
        return null;
    }
}
