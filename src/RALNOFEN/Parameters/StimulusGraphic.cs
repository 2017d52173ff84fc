using UnityEngine;

namespace RALNOFEN.Parameters
{
    /// <summary>A plot of a rendered interval: its points, with x and y in 0..1, drawn as a line in a widget area.</summary>
    public class StimulusGraphic
    {
        public Vector2[] Points { get; }

        public StimulusGraphic(Vector2[] points)
        {
            Points = points;
        }

        public void PopulateWidget(GameObject widgetArea)
        {
            var plot = new GameObject("Plot");
            plot.transform.SetParent(widgetArea.transform, false);
            plot.AddComponent<RectTransform>();
            plot.AddComponent<UILineRenderer>().points = Points;
        }
    }
}
