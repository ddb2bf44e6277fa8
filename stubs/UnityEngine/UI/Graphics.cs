// Stand-in for the drawn elements of UnityEngine.UI (Graphic, Text, Image): they hold what they would show,
// nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material { get; set; }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		private string m_Text = "";
		public int fontSize = 14;
		public float lineSpacing = 1;
		public FontStyle fontStyle = FontStyle.Normal;

		public string text {
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	public class Image : MaskableGraphic
	{
		private float m_FillAmount = 1;

		public Sprite sprite { get; set; }

		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Sizes the element to its sprite's pixel size.
		public void SetNativeSize()
		{
			RectTransform rt = transform as RectTransform;
			if (sprite != null && rt != null)
				rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
