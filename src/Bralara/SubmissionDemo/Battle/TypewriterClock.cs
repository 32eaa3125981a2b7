/*
 * A pure timer that turns elapsed time into a count of shown characters. Step accumulates time,
 * and each character costs 1/charsPerSecond plus a pause decided by the character before it.
 * Callers read Shown, Done and LastIsVoiced after each Step.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 台詞が 1 文字ずつ現れるときの時計。
    /// 経過時間を積み上げ、端数は次の文字へ持ち越す。句読点のあとには間を置く。
    /// </summary>
    public sealed class TypewriterClock
    {
        readonly string _line;
        readonly float _perChar;
        float _clock;
        float _need;

        public int Shown { get; private set; }
        public int Total => _line.Length;
        public bool Done => Shown >= Total;

        public TypewriterClock(string line, float charsPerSecond)
        {
            _line = line ?? "";
            // The floor of 1 caps the wait at 1 s per character; 22 gives about 0.045 s.
            _perChar = 1f / Mathf.Max(1f, charsPerSecond);
            // Even the first character waits one interval.
            _need = _perChar;
        }

        /// <summary>
        /// この文字のあとに置く余白（1 字ごとの間とは別に、句読点や 3 点リーダーで少し止まる）。
        /// </summary>
        public static float PauseAfter(char ch)
        {
            switch (ch)
            {
                case '、': case '，': return 0.16f;
                case '。': case '！': case '？': return 0.26f;
                case '…': return 0.22f;
            }
            return 0f;
        }

        /// <summary>経過時間を渡すと、この呼び出しで新たに現れた文字数が戻る。</summary>
        public int Step(float dt)
        {
            // Negative time is treated as none, so the clock never runs backward.
            if (dt < 0f) dt = 0f;
            _clock += dt;
            int appeared = 0;
            // Leftover time carries over. Example: with perChar 0.05 and dt 0.12, two characters
            // appear and 0.02 carries. If the second character is '。', the next wait is 0.31.
            while (_clock >= _need && Shown < Total)
            {
                _clock -= _need;
                Shown++;
                appeared++;
                // The pause belongs to the character just shown, so a comma or full stop delays
                // the character after it.
                _need = _perChar + PauseAfter(_line[Shown - 1]);
            }
            return appeared;
        }

        /// <summary>いま現れた文字が声の字か（句読点・空白・改行を除く）。</summary>
        public bool LastIsVoiced => Shown > 0 && PauseAfter(_line[Shown - 1]) == 0f
                                    && _line[Shown - 1] != ' ' && _line[Shown - 1] != '\n'
                                    && _line[Shown - 1] != '\u3000';
    }
}
