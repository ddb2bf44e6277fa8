// Stand-in for UnityEngine.UI scrolling and layout (ScrollRect, layout groups): they keep their settings;
// nothing is laid out or scrolled on screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition = 1;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public TextAnchor childAlignment = TextAnchor.UpperLeft;

		/// <summary>
		/// Empty here; Unity computes the children's sizes.
		/// </summary>
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	public class HorizontalLayoutGroup : LayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public int constraintCount = 2;
	}
}
