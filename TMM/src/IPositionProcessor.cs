/*
 * Consumer of positions, identified by AppID, with a Cleanup step.
 */
namespace TMM
{
    public interface IPositionProcessor
    {
        string AppID();

        void ProcessPosition(Position Pos);

        void Cleanup();

    }
}
