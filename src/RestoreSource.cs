/// <summary>
/// Two restore sources: from snapshots or from tombstone.
/// </summary>
public enum RestoreSource
{
    RestoreFromSnapshots,
    RestoreFromTombstone
}
