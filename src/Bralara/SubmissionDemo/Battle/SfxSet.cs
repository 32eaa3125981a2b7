/*
 * Describes one action's sound as layers that play together. Play draws one pitch factor and one
 * volume factor and shares them across all layers. For each layer it picks a variant, avoiding an
 * immediate repeat, and passes the clip to BattleSfx either now or after the layer's delay.
 * Layer.last is runtime state stored on the layer itself.
 */
using System;
using UnityEngine;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 1 行動ぶんの効果音。
    /// ・同時に鳴らす層（layers）を持ち、層ごとに候補（variants）から 1 つ引いて
    ///   BattleSfx で鳴らす。
    /// ・候補を複数持つ層は、直前と同じを連続させない。
    /// ・鳴らすたびにピッチと音量を少し揺らす。
    /// </summary>
    [Serializable]
    public sealed class SfxSet
    {
        [Serializable]
        public sealed class Layer
        {
            [Tooltip("この層だけの遅れ（秒）。打撃の後の残響などに")]
            public float delay;
            public AudioClip[] variants = Array.Empty<AudioClip>();
            public float volume = 1f;
            public float pitch = 1f;
            /// <summary>
            /// Unity does not serialize an internal field, so this starts at -1 after loading and
            /// holds no pick yet.
            /// </summary>
            internal int last = -1;
        }

        public Layer[] layers = Array.Empty<Layer>();
        [Tooltip("ピッチの揺らぎ幅（0.04 で ±4%）")]
        public float pitchJitter = 0.04f;
        [Tooltip("音量の揺らぎ幅（0.2 で約 ±2dB）")]
        public float volumeJitter = 0.2f;

        /// <summary>
        /// A layer containing only null clips still counts as non-empty here.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (var layer in layers)
                {
                    if (layer != null && layer.variants.Length > 0) return false;
                }
                return true;
            }
        }

        /// <param name="volume">場面ごとの音量倍率</param>
        public void Play(float volume = 1f, float pitch = 1f)
        {
            // pitchJitter 0.04 gives a factor between 0.96 and 1.04.
            float p = pitch * (1f + UnityEngine.Random.Range(-pitchJitter, pitchJitter));
            // Volume uses half the jitter, so 0.2 gives a factor between 0.9 and 1.1.
            float v = volume * (1f + UnityEngine.Random.Range(-volumeJitter, volumeJitter) * 0.5f);
            foreach (var layer in layers)
            {
                if (layer == null || layer.variants.Length == 0) continue;
                // The integer Range excludes its maximum, so pick is a valid index.
                int pick = UnityEngine.Random.Range(0, layer.variants.Length);
                // 2 つ以上ある層で、直前と同じに当たったら隣へずらす
                if (layer.variants.Length > 1 && pick == layer.last)
                {
                    // Example: with 3 variants, last=2 and pick=2, this becomes 0. The variant
                    // after the last one therefore comes up twice as often.
                    pick = (pick + 1) % layer.variants.Length;
                }
                layer.last = pick;
                var clip = layer.variants[pick];
                // A null slot still updates the layer's last pick but plays nothing.
                if (clip == null) continue;
                if (layer.delay > 0f)
                {
                    BattleSfx.PlayDelayed(clip, v * layer.volume, p * layer.pitch, layer.delay);
                }
                else
                {
                    BattleSfx.Play(clip, v * layer.volume, p * layer.pitch);
                }
            }
        }

        /// <summary>
        /// The single layer has pitch 1 and no delay. A null clip gives a set that IsEmpty calls
        /// non-empty but that plays nothing.
        /// </summary>
        public static SfxSet Single(AudioClip clip, float volume = 1f)
        {
            return new SfxSet
            {
                layers = new[] { new Layer { variants = new[] { clip }, volume = volume } },
            };
        }
    }
}
