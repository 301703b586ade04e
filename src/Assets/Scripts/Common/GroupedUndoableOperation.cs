/*
 * Treats a list of undoable operations as one: Do runs them first to last and Undo walks them last
 * to first.
 */
using System.Collections.Generic;

namespace BravoNo {
	public class GroupedUndoableOperation: UndoableOperation {
		private List<IUndoableOperation> _operations;

		public GroupedUndoableOperation(List<IUndoableOperation> operations) {
			// The caller's list is kept, not copied, so later edits to that list change what Do
			// and Undo run.
			_operations = operations;
		}

		public override string Description {
			get {
				return "GroupedUndoableOperation: " + _operations.Count;
			}
		}

		public List<IUndoableOperation> operations {
			get {
				return _operations;
			}
		}

		public override void Do() {
			foreach (IUndoableOperation operation in operations) {
				operation.Do();
			}
		}

		// Undo in reverse order
		public override void Undo() {
			for (int i = operations.Count - 1; i >= 0; i--) {
				operations[i].Undo();
			}
		}
	}
}
