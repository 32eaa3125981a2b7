/*
 * Names three demo sections, in declared order: BeforeDeadline, AfterDeadline, Battle.
 */
namespace Bralara.SubmissionDemo
{
    public enum DemoSection
    {
        BeforeDeadline,
        AfterDeadline,
        Battle
    }
}
