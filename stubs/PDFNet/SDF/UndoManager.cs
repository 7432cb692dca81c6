// Stands in for pdftron.SDF.UndoManager: a history of a document's states. Each snapshot keeps
// the document's bytes; undo and redo put the document back to one of them.
using pdftron.PDF;

namespace pdftron.SDF;

public class UndoManager
{
    private readonly PDFDoc _doc;
    private readonly List<DocSnapshot> _states = new();
    private int _current;

    internal UndoManager(PDFDoc doc)
    {
        _doc = doc;
        _states.Add(Capture());
    }

    public bool CanUndo() => _current > 0;

    public bool CanRedo() => _current < _states.Count - 1;

    /// <summary>
    /// Records the document as it is now; the states that could be redone are dropped.
    /// </summary>
    public ResultSnapshot TakeSnapshot()
    {
        _states.RemoveRange(_current + 1, _states.Count - _current - 1);
        _states.Add(Capture());
        _current++;
        return new ResultSnapshot(_states[_current - 1], _states[_current]);
    }

    public ResultSnapshot Undo()
    {
        if (!CanUndo())
            return new ResultSnapshot(_states[_current], _states[_current]);
        _current--;
        _doc.Restore(_states[_current].Bytes, _states[_current].Password);
        return new ResultSnapshot(_states[_current + 1], _states[_current]);
    }

    public ResultSnapshot Redo()
    {
        if (!CanRedo())
            return new ResultSnapshot(_states[_current], _states[_current]);
        _current++;
        _doc.Restore(_states[_current].Bytes, _states[_current].Password);
        return new ResultSnapshot(_states[_current - 1], _states[_current]);
    }

    private DocSnapshot Capture() => new(_doc.GetBytes(), _doc.Password);
}
