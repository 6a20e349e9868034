/*
 * Holds the player's Idle or Walk state, starting at Idle; only TransitionToState changes it.
 */
using Mirror;

public class PlayerMovement : NetworkBehaviour
{
    public enum PlayerState
    {
        Idle,
        Walk
    }

    public PlayerState CurrentState { get; private set; }

    public void TransitionToState(PlayerState state)
    {
        CurrentState = state;
    }
}
