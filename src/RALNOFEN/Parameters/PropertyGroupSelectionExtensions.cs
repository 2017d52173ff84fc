namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The name under which the editor offers a group's class in its slot's dropdown.
    /// </summary>
    public static class PropertyGroupSelectionExtensions
    {
        /// <summary>The title of the group's class as a choice (<see cref="PropertyChoiceTitleAttribute"/>), else the title of the slot it fills.</summary>
        public static string GetSelectionTitle(this IPropertyGroup group)
        {
            PropertyChoiceTitleAttribute choiceTitle = PropertyGroupSchema.GetChoiceTitle(group.GetType());
            return choiceTitle != null ? choiceTitle.title : group.GetGroupAttribute().title;
        }
    }
}
