/*
 * Horizontal text alignment choices: left, center or right.
 */
namespace CdgCreator.Models
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }
}
