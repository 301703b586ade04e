/*
 * Wraps a list of operations so they act as one builder operation: Do and Undo pass through to a
 * GroupedUndoableOperation. AffectedCoordinates reports the union of every member's coordinates,
 * and the coordinate-filtered Undo lets each member decide for itself, in reverse order.
 */
using System.Collections.Generic;
using BravoNo;

public class GroupedBuilderOperation : BuilderOperation
{
    GroupedUndoableOperation _groupedOperation;

    // Constructor

    public GroupedBuilderOperation(List<IUndoableOperation> operations) : base(null)
    {
        _groupedOperation = new GroupedUndoableOperation(operations);
    }

    // UndoableOperation

    public override string Description =>
        "GroupedBuilderOperation: " + _groupedOperation.operations.Count;

    public GroupedUndoableOperation groupedOperation
    {
        get { return _groupedOperation; }
    }

    // BuilderOperation

    public override HashSet<Coordinate> AffectedCoordinates()
    {
        var coordinates = new HashSet<Coordinate>();
        // The foreach casts each member to BuilderOperation, so every grouped operation must be
        // one, or an InvalidCastException is thrown.
        foreach (BuilderOperation operation in groupedOperation.operations)
        {
            coordinates.UnionWith(operation.AffectedCoordinates());
        }
        return coordinates;
    }

    public override void Do()
    {
        _groupedOperation.Do();
        base.Do();
    }

    public override void Undo()
    {
        _groupedOperation.Undo();
        base.Undo();
    }

    public override void Undo(IEnumerable<Coordinate> affectedCoordinates)
    {
        var coordinates = new HashSet<Coordinate>(affectedCoordinates);
        coordinates.IntersectWith(AffectedCoordinates());
        // Walks from last to first so later operations are reversed before the ones they followed;
        // each member receives the full given set and undoes only if its own coordinates fall
        // inside it.
        for (int i = _groupedOperation.operations.Count - 1; i >= 0; i--)
        {
            var operation = _groupedOperation.operations[i] as BuilderOperation;
            operation.Undo(affectedCoordinates);
        }
    }
}
