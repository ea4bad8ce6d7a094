using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

/// <summary>
/// One store product of an IAP pack; StoreKey is its product id in the store.
/// </summary>
public class IAPPackage
{
    public string StoreKey;

    public IAPPackage(JSONNode package)
    {
        StoreKey = package["store_key"].sanitizeJSON();
    }
}
