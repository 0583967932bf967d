/*
 * Receives purchase and activity-result messages as JSON strings on the Global component and
 * passes them on to purchase handling and to the IAB layer.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Global : MonoBehaviour
{
    private static bool appReceiptRefreshEnabled = false;

    public void PurchaseInfo(string jsonObject)
    {
        var options = Json.Deserialize(jsonObject) as Dictionary<string, object>;
        string productId = options["productId"] as string;
        string purchaseToken = options["purchaseToken"] as string;
        int purchaseState = Convert.ToInt32(options["purchaseState"]);

        // Only purchaseState 0 applies the purchase; any other state is ignored. A JSON object
        // missing one of the three keys throws KeyNotFoundException.
        if (purchaseState == 0)
            ApplyPurchase(productId, purchaseToken);
    }

    public void OnActivityResult(string jsonObject)
    {
        IAB.OnActivityResult(jsonObject);
    }
}
