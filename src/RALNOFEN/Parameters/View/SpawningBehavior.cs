namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// How <see cref="StimulusView"/> renders the choices (<see cref="AppendSelectionAttribute"/> slots) it spawns.
    /// </summary>
    public enum SpawningBehavior
    {
        /// <summary>A class dropdown when the slot offers more than one class; a slot with one class and nothing to edit is left out.</summary>
        Default = 0,
        /// <summary>Every slot is rendered, even with one class and nothing to edit.</summary>
        AlwaysRender,
        /// <summary>Every slot is rendered with its class dropdown, even when it offers a single class.</summary>
        FullSelection,
        /// <summary>Slots are rendered without a class dropdown: the class can't be changed here.</summary>
        HideSelection
    }
}
