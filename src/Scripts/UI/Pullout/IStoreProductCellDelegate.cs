/// <summary>
/// Receives a store product cell's buy press, given that cell.
/// </summary>
public interface IStoreProductCellDelegate
{
  void CellDidPressBuy(StoreProductCell cell);
}
