/// <summary>
/// Chooses between continuing and stopping once a loop finishes.
/// </summary>
public enum CPC_EAfterLoop
{
    Continue,               // Continue.
    Stop,                   // Stop.
}
