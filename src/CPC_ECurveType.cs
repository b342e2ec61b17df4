/// <summary>
/// Custom is the choice beside the two built-in curve shapes.
/// </summary>
public enum CPC_ECurveType
{
    EaseInAndOut,           // Ease in and ease out.
    Linear,                 // Linear.
    Custom,                 // Custom.
}
