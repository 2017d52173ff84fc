// Stand-in for UnityEngine.UI.GraphicRaycaster (uGUI package): finds the graphics under a screen point among this
// canvas's children, topmost (last drawn) first. Graphics that are disabled, not raycast targets, or under a
// CanvasGroup that blocks no raycasts are skipped. Rects are compared in world units (screen pixels for an overlay canvas).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            Vector3[] corners = new Vector3[4];
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (!g.IsActive() || !g.raycastTarget || g.rectTransform == null || !HostInput.ReceivesRaycasts(g.gameObject))
                {
                    continue;
                }
                g.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
                {
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
                }
            }
        }
    }
}
