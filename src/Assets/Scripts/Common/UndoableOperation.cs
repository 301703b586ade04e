/*
 * Base for operations that can be done and undone; Description gives a fixed label unless
 * overridden.
 */
namespace BravoNo {
	public abstract class UndoableOperation: IUndoableOperation {
		public abstract void Do();
		public abstract void Undo();

		public virtual string Description {
			get {
				return "UndoableOperation";
			}
		}
	}
}
