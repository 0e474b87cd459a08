using UnityEngine;

/// <summary>
/// State machine behavior for exiting out of the drifting state.
/// </summary>
public class ExitDrift : StateMachineBehaviour {
    [SerializeField] private string driftingVariableName = "Drifting";
    [SerializeField] private string endDriftVariableName = "EndDrift";

    /// <summary>
    /// Clears both flags so the next drift starts clean and the end transition does not fire again.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.SetBool(driftingVariableName, false);
        animator.SetBool(endDriftVariableName, false);
    }
}
