/*
 * Keeps a linear history of undoable operations with a cursor, _operationIndex, on the most
 * recently done one. DoOperation runs an operation and then records it, while AddOperation records
 * one already done, first dropping any redoable tail. Undo moves the cursor back after undoing.
 * Redo moves it forward before re-doing. Each step raises its own event, then onUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BravoNo {
	public class UndoManager: MonoBehaviour {
		public delegate void DidAddOperation(UndoableOperation operation);
		public delegate void DidUndo(UndoableOperation operation);
		public delegate void DidDo(UndoableOperation operation);
		public delegate void DidUpdate(UndoManager undoManager, UndoableOperation operation);

		public const string UNDO_MANAGER_NAME = "UndoManager";

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check even with no
		/// subscribers.
		/// </summary>
		public event DidUndo onAddOperation = (UndoableOperation uo) => { };
		public event DidUndo onUndo = (UndoableOperation uo) => { };
		public event DidDo onDo = (UndoableOperation uo) => { };
		public event DidUpdate onUpdate = (UndoManager um, UndoableOperation uo) => { };

		public bool isPersistent = true;
		public int maxOperationsCount = 0;
		public object context = null; // optional context for undoable operations

		List<UndoableOperation> _operations = new List<UndoableOperation>();
		/// <summary>
		/// Starts at 0 on an empty list, which is why CanUndo also checks the count; it drops to -1
		/// once every operation is undone.
		/// </summary>
		int _operationIndex = 0;

		void Awake() {
			// Keep across scene loads if settings dictate
			if (isPersistent) {
				DontDestroyOnLoad(gameObject);
			}
		}

		public void DoOperation(UndoableOperation operation) {
			// Delegate
			operation.Do();
			onDo(operation);

			// Add
			AddOperation(operation);
		}

		public void AddOperation(UndoableOperation operation) {
			// If we had redo'ed operations, we need to remove them now
			if (CanRedo()) {
				// E.g. with 5 operations and the cursor at 2, entries 3 and 4 are removed, and the
				// new operation lands at index 3.
				_operations.RemoveRange(_operationIndex + 1, _operations.Count - _operationIndex - 1);
			}

			// Add
			_operations.Add(operation);
			_operationIndex = _operations.Count - 1;

			// Delegates
			onAddOperation(operation);
			onUpdate(this, operation);
		}

		UndoableOperation CurrentOperation() {
			if (_operations.IsEmpty()) {
				return null;
			}
			return _operations[_operationIndex];
		}

		public bool CanUndo() {
			return _operations.Count > 0 && _operationIndex >= 0;
		}

		public void Undo() {
			UndoableOperation operation = CurrentOperation();
			// Expects CanUndo to be true, since the operation at the cursor is read before the
			// cursor moves back.
			operation.Undo();
			_operationIndex--;
			onUndo(operation);
			onUpdate(this, operation);
		}

		public bool CanRedo() {
			return _operationIndex < (_operations.Count - 1);
		}

		public void Redo() {
			// Expects CanRedo to be true: the cursor moves to the next operation before it is
			// re-done.
			_operationIndex++;
			UndoableOperation operation = CurrentOperation();
			operation.Do();
			onDo(operation);
			onUpdate(this, operation);
		}
	}
}
