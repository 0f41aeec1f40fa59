/// <summary>
/// Called after an inventory item was sold, with the id it had.
/// </summary>
public delegate void SellCallBack(long inventoryId);
