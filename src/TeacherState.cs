namespace PelreLin
{
    public enum TeacherState
    {
        Write,          // 칠판에 쓰는 중
        TurnWaiting,    // 돌아보는 애니
        TurnPerfect     // 학생들을 보는 중
    }
}
