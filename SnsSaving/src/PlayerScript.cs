/*
 * Records which animation state a player is in; ChangeAnimation only stores the value.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour
{
    public enum AnimationState
    {
        ThrowedIdle,
        Reaction,
        Reaction2,
    }

    public AnimationState animationState = AnimationState.ThrowedIdle;

    public void ChangeAnimation(AnimationState state)
    {
        animationState = state;
    }
}
