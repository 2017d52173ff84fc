/*
 * Contour built from indexed sub-contours. It translates Gabor counts, gives base cell extents,
 * and supports setting orientation, regenerating and reorienting. GetDistractor returns another
 * IContour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Vision
{
    public interface IContour
    {
        ContourClass ContourClass { get; }
        
        IEnumerable<ISubContour> GetSubContours();
        ISubContour GetSubContour(int index);

        Vector2 GetBaseCellExtents(int gaborCount);
        int TranslateRequestedCount(int gaborCount);

        void SetOrientation(Quaternion orientation);
        void Regenerate();
        void Reorient();

        IContour GetDistractor();
        float GetOrientation();
    }
}
