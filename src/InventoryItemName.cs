/// <summary>The items a player can carry in PlayerInventory.</summary>
public enum InventoryItemName
{
    Chocks,
    ChocksSmall,
    Tarpaulin
}
