using System;
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// Per-member card data for the HUD's party card row.
    /// </summary>
    [Serializable]
    public sealed class PartyCardStyle
    {
        public string memberName;
        public Sprite card;
        public Vector2 boxOffset;
        public Vector2 boxSize;
    }
}
