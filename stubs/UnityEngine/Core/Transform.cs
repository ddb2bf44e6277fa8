// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, a real hierarchy whose world values
// come from the parent chain. Find(path) creates missing children (as a scene would hold them).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> kids = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position {
			get => parentT == null ? lp : parentT.TransformPoint(lp);
			set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => parentT == null ? lr : parentT.rotation * lr;
			set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		/// <summary>
		/// Unlike Unity, where eulerAngles can also be read, this stub only lets it be set, by
		/// turning the Euler angles into a world rotation.
		/// </summary>
		public Vector3 eulerAngles { set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = lp + lr * Vector3.Scale(ls, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(lr) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - lp);
			return new Vector3(div(v.x, ls.x), div(v.y, ls.y), div(v.z, ls.z));
		}
		static float div(float a, float b) => b == 0 ? 0 : a / b;
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public void Translate(Vector3 t) => Translate(t, Space.Self);
		public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Rotate(Vector3 euler) => lr = lr * Quaternion.Euler(euler);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

		public Transform parent => parentT;
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) => Runtime.setParent(this, p, worldPositionStays);
		internal void copyLocal(Transform from) { lp = from.lp; lr = from.lr; ls = from.ls; }
		internal void setWorld(Vector3 pos, Quaternion rot, Vector3 scale)
		{
			position = pos; rotation = rot;
			Vector3 ps = parentT == null ? Vector3.one : parentT.lossyScale;
			ls = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
		}

		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
		public int GetSiblingIndex() => parentT == null ? Runtime.roots.IndexOf(go) : parentT.kids.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// Unlike Unity, which also reorders root objects in the scene, this stub leaves a
			// transform with no parent where it is, although GetSiblingIndex still reports its
			// place among the roots.
			if (parentT == null) return;
			parentT.kids.Remove(this);
			parentT.kids.Insert(Math.Max(0, Math.Min(index, parentT.kids.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

		// The child at "A/B/C" (Find("") is this transform); missing children are created as empty UI objects.
		public Transform Find(string path)
		{
			Transform t = this;
			if (path == "") return t;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform k in t.kids) if (k.go.name == part) { next = k; break; }
				if (next == null) {
					GameObject g = new GameObject(part);
					next = g.AddComponent<RectTransform>();
					next.SetParent(t, false);
					g.layer = t.go.layer;
				}
				t = next;
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f), anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);

		// The stand-in keeps the anchored position as the local x/y (anchors at the parent's pivot).
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		Vector2 parentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;
		Vector2 size => Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
		public Rect rect { get { Vector2 s = size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
		public Vector2 offsetMax {
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = sizeDelta;
			s[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = s;
		}
	}
}
