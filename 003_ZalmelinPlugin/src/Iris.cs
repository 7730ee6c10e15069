/// <summary>
/// Iris command codes; OpenStart is passed as the About button's argument.
/// </summary>
public enum Iris : int
{
    OpenStart = 1,
    OpenStop = 2,
    CloseStart = 3,
    CloseStop = 4,
}
