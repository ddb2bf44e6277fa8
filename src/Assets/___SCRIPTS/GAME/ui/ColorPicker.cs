/*
 * Logs its public color field once when the component starts.
 */
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	public Color color;

	private void Start()
	{
		UnityEngine.MonoBehaviour.print("Color :: " + this.color);
	}
}
