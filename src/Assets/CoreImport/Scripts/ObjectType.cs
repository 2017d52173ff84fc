/// <summary>
/// Types of objects.
/// </summary>
public enum ObjectType {
    Target,         // Target object
    Distractor,     // Distractor object
    /// <summary>
    /// There is no MAX member, and None is 2, so default(ObjectType) is Target, not None.
    /// </summary>
    None            // No object
}
