namespace Vision
{
    public abstract partial class GaborGridTask
    {
        /// <summary>
        /// Looks for a free place for a feature, starting at the desired location and walking outwards one feature
        /// width at a time (a flood fill over the grid). Gives the first free location found.
        /// </summary>
        protected bool AddFeature_WalkFromLocation(in GridLocation desired, out GridLocation location)
        {
            TriedLocations.Clear();
            LocationsToTry.Clear();
            LocationsToTry.Push(desired);

            while (LocationsToTry.Count > 0)
            {
                GridLocation candidate = LocationsToTry.Pop();
                if (!TriedLocations.Add(candidate) || !GetLocationInRange(candidate))
                {
                    continue;
                }

                if (TestGridLocation(candidate))
                {
                    location = candidate;
                    return true;
                }

                foreach (GridLocation step in GridSearch)
                {
                    GridLocation next = candidate + step;
                    if (!TriedLocations.Contains(next))
                    {
                        LocationsToTry.Push(next);
                    }
                }
            }

            location = default;
            return false;
        }
    }
}
