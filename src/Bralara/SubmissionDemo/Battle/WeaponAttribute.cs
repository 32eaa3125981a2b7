/*
 * None makes WeaponRowView hide the attribute box, and Water labels it.
 */
namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>武器の属性。</summary>
    public enum WeaponAttribute
    {
        None,
        Water
    }
}
