/*
 * Plays one-shot 2D sounds. Each call spawns a GameObject with its own AudioSource, plays the clip
 * once and destroys the object after the clip length divided by pitch plus 0.1 s.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 効果音を2Dで一度だけ鳴らす。
    /// </summary>
    public static class DemoSfx
    {
        /// <summary>一度きりの音を出す。呼び出しごとに専用のオブジェクトを作り終わったら消す。</summary>
        public static void Play(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            if (clip == null)
            {
                return;
            }
            GameObject go = new GameObject("Sfx_" + clip.name, typeof(AudioSource));
            AudioSource src = go.GetComponent<AudioSource>();
            src.clip = clip;
            src.volume = volume;
            src.pitch = pitch;
            src.spatialBlend = 0f; // 2D
            src.playOnAwake = false;
            src.Play();
            // Example: a 2 s clip at pitch 0.9 is removed after about 2.32 s; the 0.1 floor keeps
            // a zero or negative pitch from giving a bad delay.
            Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }
    }
}
