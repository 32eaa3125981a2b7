/*
 * Plays a one-shot 2D sound through a temporary GameObject that carries its own AudioSource.
 * Destruction of that object is scheduled for when the clip should have finished. PlayDelayed adds
 * its delay to both the start time and the lifetime.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 戦闘演出用の効果音の鳴らし方。
    /// 使い捨ての AudioSource を生成して鳴らし、再生終了後に破棄する
    /// （1 音ごとに別の AudioSource なので、重ねて鳴らしても互いに切れない）。
    /// </summary>
    public static class BattleSfx
    {
        /// <summary>spatialBlend = 0 は 2D（距離で聞こえ方が変わらない）。</summary>
        public static void Play(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            // A null clip creates nothing.
            if (clip == null) return;
            var go = new GameObject("Sfx_" + clip.name,
                typeof(AudioSource));
            var src = go.GetComponent<AudioSource>();
            src.clip = clip;
            src.volume = volume;
            src.pitch = pitch;
            src.spatialBlend = 0f;
            src.playOnAwake = false;
            src.Play();

            // Higher pitch plays faster, so the lifetime is the clip length divided by pitch, plus
            // a 0.1 s margin. Pitch is floored at 0.1 to keep zero or negative values from giving
            // a useless time. Example: a 1.2 s clip at pitch 2 is destroyed after 0.7 s.
            Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }

        /// <summary>
        /// delay 秒だけ待ってから鳴らす。
        /// AudioSource.PlayDelayed を使い、待ち時間の分だけ破棄も遅らせる。
        /// </summary>
        public static void PlayDelayed(AudioClip clip, float volume, float pitch, float delay)
        {
            if (clip == null) return;
            var go = new GameObject("Sfx_" + clip.name,
                typeof(AudioSource));
            var src = go.GetComponent<AudioSource>();
            src.clip = clip;
            src.volume = volume;
            src.pitch = pitch;
            src.spatialBlend = 0f;
            src.playOnAwake = false;
            src.PlayDelayed(delay);
            // Example: a delay of 0.3 and a 1 s clip at pitch 1 give a lifetime of 1.4 s.
            Object.Destroy(go,
                delay + clip.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }
    }
}
