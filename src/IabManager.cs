using System.Collections.Generic;

/// <summary>The in-app billing manager; its inventory holds the products the player has.</summary>
public class IabManager : State
{
    public IabInventory Inventory = new IabInventory();
}

/// <summary>The player's products: the count of each, by type and id ("activatetrack/Summit").</summary>
public class IabInventory
{
    public readonly Dictionary<string, int> Products = new Dictionary<string, int>();

    public void AddProduct(string type, int price, string id, int count, bool owned)
    {
        string key = type + "/" + id;
        Products[key] = Products.GetValueOrDefault(key) + count;
    }
}
