// The namespace of the tutorial's panel, which Tutorial.cs imports.
namespace Page.Game {
	/// <summary>
	/// It has no members; only its name, Page.Game.Panel, can be referred to.
	/// </summary>
	static class Panel {
	}
}
