/*
 * Plain enumerations naming git states and choices, with no behaviour of their own; each member
 * takes its declaration position as its integer value, so reordering or inserting members changes
 * any stored or compared numbers.
 */
using System.Runtime.CompilerServices;

namespace MimeVik.Core.Git;

public enum ChangeKind
{
    Added,
    Modified,
    Deleted,
    Renamed,
    Copied,
    TypeChanged,
    Untracked,
    Conflicted,
}

public enum ConflictChoice
{
    /// <summary>
    /// None is value 0, so an unassigned ConflictChoice field or default(ConflictChoice) reads as
    /// None.
    /// </summary>
    None,
    Ours,
    Theirs,
    OursThenTheirs,
    TheirsThenOurs,
    Suggested,
    Custom,
}

public enum DiffLineKind
{
    Context,
    Added,
    Removed,
    NoNewline,
}

public enum DiffSource
{
    WorkingTree,
    Index,
    Commit,
    Untracked,
    Range,
}

public enum FlowKind
{
    Feature,
    Release,
    Hotfix,
}

public enum PullMode
{
    Merge,
    Rebase,
    FastForwardOnly,
}

public enum RebaseAction
{
    Pick,
    Reword,
    Squash,
    Fixup,
    Drop,
}

public enum RefKind
{
    LocalBranch,
    RemoteBranch,
    Tag,
    Stash,
    Other,
}

public enum RepositoryOperation
{
    None,
    Merge,
    Rebase,
    CherryPick,
    Revert,
    Bisect,
}

public enum ResetMode
{
    Soft,
    Mixed,
    Hard,
}
