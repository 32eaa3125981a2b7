namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 少年F の本音と敵化の台詞。仲間化率が閾値をまたぐたびに本音が 1 つ出る。
    /// </summary>
    public static class BattleDemoRules
    {
        /// <summary>
        /// HonneLines[i] is spoken when the rate crosses HonneThresholds[i]; the two stay the same
        /// length and in the same order.
        /// </summary>
        public static readonly int[] HonneThresholds = { 40, 60, 80 };

        public static readonly string[] HonneLines =
        {
            "……なんで水で撃つんだよ。あいつ、苦しそうじゃないか。",
            "運ぶだけなんだろ。……手伝ったって、いいじゃないか。",
            "ごめん。おれ、もう……そっちへ行きたい。",
        };

        public static readonly string[] ConversionLines =
        {
            "……はこぶの、てつだう。",
            "少年Fは、ハコビトの側へ歩いていった。",
        };
    }
}
