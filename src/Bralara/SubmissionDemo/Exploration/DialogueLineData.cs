using System;
using System.Collections.Generic;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 会話の 1 行。choices があれば主人公の問いとして選ばせる。
    /// </summary>
    [Serializable]
    public sealed class DialogueLineData
    {
        public string speaker;
        public string text;
        /// <summary>None keeps the previous partner's portrait.</summary>
        public PortraitKey portrait;
        public List<string> choices;
        /// <summary>-1: always shown; otherwise only when the last choice picked equals it.</summary>
        public int onlyIfChoice = -1;
        public bool exitProtagonist;
        public bool approach;
        public bool shout;
        /// <summary>文字送りの速さの倍率（1 で通常）。</summary>
        public float speed = 1f;
    }
}
