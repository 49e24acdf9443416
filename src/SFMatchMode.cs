/// <summary>
/// The three kinds of match: practice, local and online.
/// </summary>
public enum SFMatchMode
{
    Practice,
    Local,
    Online
}
