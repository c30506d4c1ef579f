using System.Collections.Generic;
using UnityEngine;

namespace Zensator
{
	/// <summary>
	/// Music and sound effects through the engine's AudioSource. Clips are blank placeholders
	/// named as the game names them.
	/// </summary>
	public class JSoundManager : MonoBehaviour
	{
		public static JSoundManager		Instance;

		AudioSource						_bgm_source;
		AudioSource						_effect_source;
		Dictionary<string, AudioClip>	_clips		= new Dictionary<string, AudioClip>();

		public void Awake()
		{
			Instance		= this;
			_bgm_source		= gameObject.AddComponent<AudioSource>();
			_effect_source	= gameObject.AddComponent<AudioSource>();
		}

		/// <summary>
		/// Loops the music, replacing what was playing.
		/// </summary>
		public void PlayBGM(string name)
		{
			_bgm_source.clip	= get_clip(name);
			_bgm_source.loop	= true;
			_bgm_source.Play();
		}

		public void PlayEffectSync(string name, float volume = 1.0f) => _effect_source.PlayOneShot(get_clip(name), volume);

		AudioClip get_clip(string name)
		{
			if (!_clips.TryGetValue(name, out var clip))
				_clips[name] = clip = new AudioClip(name);
			return clip;
		}
	}
}
