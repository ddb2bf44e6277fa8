// Stand-in for UnityEngine.U2D.SpriteAtlas: art is not shipped, so every sprite asked for is a blank
// placeholder carrying the asked name (the same one on each call).
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		[NonSerialized] private Dictionary<string, Sprite> sprites;

		public Sprite GetSprite(string name)
		{
			if (sprites == null)
				sprites = new Dictionary<string, Sprite>();
			Sprite s;
			// Unity clones the sprite per call and gives null for names not in the atlas.
			if (!sprites.TryGetValue(name, out s) || s == null) {
				s = new Sprite { name = name };
				sprites[name] = s;
			}
			return s;
		}
	}
}
