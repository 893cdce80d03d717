// Stand-in for Unity's Transform and RectTransform: the hierarchy, local and world space, and the
// RectTransform layout values computed from the parent's rect as Unity computes them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		protected Vector3 ownLocalPosition;
		Quaternion ownLocalRotation = Quaternion.identity;
		Vector3 ownLocalScale = Vector3.one;

		public virtual Vector3 localPosition { get { return ownLocalPosition; } set { ownLocalPosition = value; } }
		public Quaternion localRotation { get { return ownLocalRotation; } set { ownLocalRotation = value; } }
		public Vector3 localScale { get { return ownLocalScale; } set { ownLocalScale = value; } }

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTransform) return;
			Vector3 position = this.position, scale = lossyScale;
			Quaternion rotation = this.rotation;
			bool was = gameObject.activeInHierarchy;
			if (parentTransform == null) Engine.RootRemoved(gameObject);
			else { gameObject.ownScene = gameObject.scene; parentTransform.children.Remove(this); }
			parentTransform = newParent;
			if (newParent == null) Engine.RootAdded(gameObject);
			else newParent.children.Add(this);
			if (worldPositionStays)
			{
				this.position = position;
				this.rotation = rotation;
				var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
			}
			Engine.ActivationChanged(gameObject, was);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		internal void ReplaceWith(Transform other)
		{
			other.ownLocalPosition = ownLocalPosition;
			other.ownLocalRotation = ownLocalRotation;
			other.ownLocalScale = ownLocalScale;
			other.parentTransform = parentTransform;
			if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = other;
			other.children.AddRange(children);
			foreach (var child in children) child.parentTransform = other;
			destroyed = true;
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the scales component by component and ignores rotation; Unity's lossyScale
		/// takes the parents' rotations into account and is only approximate when rotated parents
		/// are scaled non-uniformly.
		/// </summary>
		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			p = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}
		public Vector3 TransformVector(Vector3 v)
		{
			v = localRotation * Vector3.Scale(localScale, v);
			return parentTransform == null ? v : parentTransform.TransformVector(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
			return Unscale(Quaternion.Inverse(localRotation) * (p - localPosition));
		}
		Vector3 Unscale(Vector3 v) { return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z)); }
	}

	public partial class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		Rect ParentRect { get { return parentTransform is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }

		public Rect rect
		{
			get
			{
				var size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-Vector2.Scale(pivot, size), size);
			}
		}

		Vector2 AnchorReference
		{
			get
			{
				var p = ParentRect;
				var anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
				return p.min + Vector2.Scale(p.size, anchor);
			}
		}

		public override Vector3 localPosition
		{
			get { var p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, ownLocalPosition.z); }
			set { anchoredPosition = (Vector2)value - AnchorReference; ownLocalPosition.z = value.z; }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
	}
}
