// Stand-in for UnityEngine.UI.Graphic (uGUI package): base of every drawn UI element. Nothing is drawn: the colour and
// material are kept, a dirty graphic rebuilds its mesh (OnPopulateMesh) at the end of the frame as the canvas update
// does, and CrossFadeColor/CrossFadeAlpha tween the canvas-renderer tint (not `color`, as in Unity) on the simulated clock.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();
        private static Material s_DefaultMaterial;

        private Color m_Color = Color.white;
        private Material m_Material;
        private Color m_RendererColor = Color.white;
        private IEnumerator m_Fade;
        private VertexHelper m_Mesh;

        static Graphic()
        {
            Player.FrameEnded += RebuildDirty;
        }

        public virtual Color color
        {
            get { return m_Color; }
            // Marks the graphic dirty even when the value is unchanged. Unity's Graphic re-dirties
            // only on a real change.
            set
            {
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material();
                    s_DefaultMaterial.name = "Default UI Material";
                }
                return s_DefaultMaterial;
            }
            set { m_Material = value; }
        }

        /// <summary>
        /// HostInput never reads this, so a graphic with raycastTarget false still gets clicks,
        /// unlike Unity, where the GraphicRaycaster skips it.
        /// </summary>
        public bool raycastTarget { get; set; } = true;

        // Host hook (not Unity API): the colour that the graphic's scene or prefab gives it (white for one the code adds),
        // from which a colour that the code sets to show a stimulus differs.
        public Color restingColor { get; private set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        internal override void KeepRestingLook()
        {
            restingColor = m_Color;
        }

        public virtual void SetVerticesDirty()
        {
            s_Dirty.Add(this);
        }

        /// <summary>
        /// Only dirties the vertices. Unity's SetAllDirty also dirties the layout and the material.
        /// </summary>
        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        /// <summary>
        /// ignoreTimeScale is ignored, so the fade always advances by the scaled Time.deltaTime,
        /// unlike Unity, which uses unscaled time when it is true.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFade(targetColor, duration, true, useAlpha);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFade(new Color(1f, 1f, 1f, alpha), duration, false, true);
        }

        protected virtual void OnEnable()
        {
            SetAllDirty();
        }

        // The default mesh: one quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return;
            }
            Rect r = rt.rect;
            UIVertex[] quad = new UIVertex[4];
            Vector2[] corners = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
            for (int i = 0; i < 4; i++)
            {
                quad[i] = UIVertex.simpleVert;
                quad[i].position = corners[i];
                quad[i].color = color;
            }
            vh.AddUIVertexQuad(quad);
        }

        private static void RebuildDirty()
        {
            if (s_Dirty.Count == 0)
            {
                return;
            }
            Graphic[] dirty = new Graphic[s_Dirty.Count];
            s_Dirty.CopyTo(dirty);
            s_Dirty.Clear();
            foreach (Graphic g in dirty)
            {
                if (g == null || !g.IsActive())
                {
                    continue;
                }
                try
                {
                    if (g.m_Mesh == null)
                    {
                        g.m_Mesh = new VertexHelper();
                    }
                    g.OnPopulateMesh(g.m_Mesh);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void CrossFade(Color target, float duration, bool useRGB, bool useAlpha)
        {
            if (m_Fade != null)
            {
                StopCoroutine(m_Fade);
                m_Fade = null;
            }
            Color start = m_RendererColor;
            Color end = new Color(useRGB ? target.r : start.r, useRGB ? target.g : start.g, useRGB ? target.b : start.b, useAlpha ? target.a : start.a);
            if (duration <= 0f || !IsActive())
            {
                m_RendererColor = end;
                return;
            }
            m_Fade = Fade(start, end, duration);
            StartCoroutine(m_Fade);
        }

        private IEnumerator Fade(Color start, Color end, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                m_RendererColor = Color.Lerp(start, end, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            m_RendererColor = end;
            m_Fade = null;
        }
    }
}
