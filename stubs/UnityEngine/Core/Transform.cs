// Stands in for the Unity engine (UnityEngine.CoreModule): Transform and RectTransform, the object hierarchy.
// Positions, rotations and scales are real (local values, composed through the parents); RectTransform keeps its
// anchors/pivot/size and computes its rect from them and its parent's rect. No layout engine runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; }
        public int hierarchyCapacity { get; set; } = 1;
        public int hierarchyCount { get { int n = 1; foreach (var c in m_Children) n += c.hierarchyCount; return n; } }
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }
        public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_Parent; if (t == null) return null; continue; }
                t = t.m_Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        [Obsolete] public Transform FindChild(string n) { return Find(n); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a GameObject a child of itself."); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var go = m_GameObject;
            bool wasActive = go.activeInHierarchy;
            EngineMessages.SendToSubtree(this, "OnBeforeTransformParentChanged");
            var old = m_Parent;
            if (old != null) old.m_Children.Remove(this);
            else EngineScenes.RemoveRoot(go);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else EngineScenes.AddRoot(go, old != null ? old.root.gameObject.m_Scene : EngineScenes.SceneForNewObjects);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            hasChanged = true;
            EngineMessages.SendToSubtree(this, "OnTransformParentChanged");
            if (old != null) EngineMessages.SendToObject(old.m_GameObject, "OnTransformChildrenChanged");
            if (p != null) EngineMessages.SendToObject(p.m_GameObject, "OnTransformChildrenChanged");
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive) EngineLifecycle.ActivationChanged(go, nowActive);
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return m_GameObject.m_Scene != null ? m_GameObject.m_Scene.roots.IndexOf(m_GameObject) : 0;
        }
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                var roots = m_GameObject.m_Scene?.roots;
                if (roots == null) return;
                roots.Remove(m_GameObject);
                roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), m_GameObject);
                return;
            }
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            EngineMessages.SendToObject(m_Parent.m_GameObject, "OnTransformChildrenChanged");
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // ---- local space ----------------------------------------------------------------------------------------
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world space ----------------------------------------------------------------------------------------
        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }


        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) { var q = Quaternion.AngleAxis(angle, axis); if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation; }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
    }

    /// <summary>A transform for UI: anchors, pivot and size relative to the parent's rect.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);


        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; Changed(); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; Changed(); } }
        /// <summary>
        /// The anchored position is its own field here, so setting localPosition or position on a
        /// RectTransform leaves anchoredPosition unchanged, and the next anchor, position, size or
        /// pivot setter recomputes the local x and y from the stored anchoredPosition. In Unity the
        /// anchored position is kept in step with localPosition, so moving the transform also
        /// changes anchoredPosition.
        /// </summary>
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; Changed(); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; Changed(); } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; Changed(); } }
        public Vector2 offsetMin
        {
            get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set { var d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); Changed(); }
        }
        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set { var d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); Changed(); }
        }

        Vector2 ParentSize { get { var p = parent as RectTransform; return p != null ? p.rect.size : Vector2.zero; } }

        /// <summary>The rect in local space: size from the anchors' span in the parent plus sizeDelta, placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentSize) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// Runs only when this RectTransform's own anchor, position, size or pivot setters run.
        /// Resizing the parent therefore leaves this local position where it was until one of those
        /// setters is called again, whereas Unity repositions anchored children when the parent's
        /// rect changes.
        /// </summary>
        void Changed()
        {
            // local position follows the anchored position, as Unity keeps it
            var ps = ParentSize;
            var p = parent as RectTransform;
            Vector2 parentPivot = p != null ? p.m_Pivot : new Vector2(0.5f, 0.5f);
            var anchorRef = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            var lp = Vector2.Scale(anchorRef - parentPivot, ps) + m_AnchoredPosition;
            base.localPosition = new Vector3(lp.x, lp.y, base.localPosition.z);
            EngineMessages.SendToObject(gameObject, "OnRectTransformDimensionsChange");
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize; int i = (int)axis;
            var sd = m_SizeDelta;
            sd[i] = size - ps[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            var amin = m_AnchorMin; amin[axis] = anchor; m_AnchorMin = amin;
            var amax = m_AnchorMax; amax[axis] = anchor; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchoredPosition = ap;
        }
    }
}
