public enum SaveDataResult {
    SavedNew,           // Saved new data.
    Overwritten,        // Saved new, overwriting pre-existing data.
    OverwriteLocked,    // Overwrite attempt failed because the file is locked.
    OverwriteQuery,     // Overwrite query returned saying data existed already.
    /// <summary>
    /// None is 4, so default(SaveDataResult) is SavedNew, not None.
    /// </summary>
    None,
}
