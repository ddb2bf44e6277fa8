// Stand-in for UnityEngine audio (AudioSource, AudioClip) and the UnityEngine.Audio namespace: no sound is made;
// a source keeps its clip and whether it is playing.
namespace UnityEngine
{
	// A placeholder clip: a name and no samples.
	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private bool m_ClipSet;
		private bool m_Playing;

		// The scene's source holds a clip: a blank placeholder until one is set.
		public AudioClip clip {
			// An unset clip gives a placeholder here; Unity gives null.
			get {
				if (!m_ClipSet) {
					m_Clip = new AudioClip { name = "AudioClip" };
					m_ClipSet = true;
				}
				return m_Clip;
			}
			set { m_Clip = value; m_ClipSet = true; }
		}

		// Playing until stopped (a placeholder clip has no end), while the source is active and enabled.
		public bool isPlaying { get { return m_Playing && isActiveAndEnabled; } }

		public void Play() { m_Playing = clip != null; }
		public void Stop() { m_Playing = false; }
	}
}

namespace UnityEngine.Audio
{
	// The project imports the namespace and uses none of its types.
	internal static class Unused { }
}
