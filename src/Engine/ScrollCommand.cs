/*
 * Horizontal scroll direction choices: none, right or left.
 */
namespace CdgCreator.Engine
{
    public enum ScrollCommand
    {
        None,
        Right,
        Left
    }
}
