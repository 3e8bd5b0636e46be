/*
 * Animator state behaviour that passes each state's info to TeacherManager.StudentDanceCheck on
 * every OnStateMove call. The call is skipped once a transition into Idle is more than 3 percent
 * along. TeacherManager is found by scene search in Awake, and again on state entry if it is still
 * null.
 */
using UnityEngine;

namespace PelreLin
{
    public class StateMachineTeacher : StateMachineBehaviour
    {
        public TeacherManager teacherManager;

        void Awake()
        {          
            teacherManager = FindObjectOfType<TeacherManager>();
        }

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (teacherManager == null)
            {
                teacherManager = FindObjectOfType<TeacherManager>();
            }
            if (GameManager.GetInstance().AIBotPlayer.Count > 0)
            {
            }
        }
        // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        override public void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Reads layer 0's transition target: with Idle as the target at normalizedTime 0.02
            // the check still runs, at 0.05 it is skipped. Without a transition into Idle the
            // check always runs.
            AnimatorStateInfo state = animator.GetNextAnimatorStateInfo(0);
            if (state.IsName("Idle"))
            {
                if(animator.GetNextAnimatorStateInfo(0).normalizedTime>= 0.03f)
                {           
                    return;
                }
            }
            teacherManager.StudentDanceCheck(stateInfo);
        }
    }
}
