/*
 * Marks whether the teacher is showing its steam warning before turning.
 */
namespace PelreLin
{
    public enum TeacherWarningState
    {
        None,
        Steam
    }
}
