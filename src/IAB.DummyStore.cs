/*
 * In-app billing calls with empty bodies; RequestProductPayment always returns false.
 */
using UnityEngine;

public static class IAB
{
    public static void Init()
    {
    }
    
    public static void ProductsRequest(string[] productIds)
    {
    }
    
    public static bool RequestProductPayment(string productId)
    {
        return false;
    }

    public static void ConsumePurchase(string purchaseToken)
    {
    }
}
