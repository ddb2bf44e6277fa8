// Stand-in for UnityEngine's Canvas and CanvasGroup, and the text enums of the UI: settings kept, nothing drawn.
// A CanvasGroup's interactable and blocksRaycasts do what they do in Unity for the controls below it.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, MiddleLeft = 3, MiddleRight = 5 }

	public enum FontStyle { Normal, Italic = 2 }

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder;
		public int sortingLayerID;

		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		private float m_Alpha = 1;
		public bool interactable = true;
		public bool blocksRaycasts = true;

		public float alpha {
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}
	}
}
