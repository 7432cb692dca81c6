// Stands in for pdftron.SDF.ResultSnapshot: a move between two document states (snapshot, undo
// or redo).
namespace pdftron.SDF;

public class ResultSnapshot
{
    private readonly DocSnapshot _previous;
    private readonly DocSnapshot _current;

    internal ResultSnapshot(DocSnapshot previous, DocSnapshot current)
    {
        _previous = previous;
        _current = current;
    }

    public DocSnapshot CurrentState() => _current;

    public DocSnapshot PreviousState() => _previous;
}
