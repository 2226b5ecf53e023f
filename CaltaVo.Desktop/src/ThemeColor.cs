/// <summary>
/// Lists three theme colors; Gray comes first, so it is the default value zero.
/// </summary>
enum ThemeColor
{
    Gray, 
    Blue,
    Red
}
