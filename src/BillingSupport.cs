/*
 * Connects to Google Play Billing as soon as it is constructed and then drives a chain of
 * callbacks: a successful setup loads in-app product details, the details response registers each
 * product with Licenses and stores the list, and then current purchases are queried so owned
 * products are marked and unacknowledged ones acknowledged. The same object is the listener for
 * every billing callback, so all results come back into its methods. The public Done/OK flags let
 * callers poll progress. A disconnect clears all of them. PurchaseNow only works once SkuDetails
 * has been filled by that chain.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Java.Lang;

class BillingSupport : Java.Lang.Object, IPurchasesUpdatedListener, IBillingClientStateListener, 
    ISkuDetailsResponseListener, IConsumeResponseListener, IAcknowledgePurchaseResponseListener
{
    /// <summary>
    /// Needed by LaunchBillingFlow, which shows the purchase screen over this activity.
    /// </summary>
    Activity Activity;
    Context Context;
    BillingClient billingClient;
    /// <summary>
    /// Filled from Licenses.LicenseNames in LoadSkuDetails; PurchaseNow indexes it, so purchases
    /// depend on that list keeping its order.
    /// </summary>
    private List<string> skuList;
    /// <summary>
    /// Stays null until OnSkuDetailsResponse succeeds; PurchaseNow iterates it.
    /// </summary>
    public IList<SkuDetails> SkuDetails;
    /// <summary>
    /// ConnectDone means setup has answered, whatever the result. ConnectOK means it answered Ok.
    /// </summary>
    public bool ConnectDone;
    public bool ConnectOK;
    public bool LoadPurchasesDone;
    public bool LoadPurchasesOK;

    public BillingSupport(Activity activity, Context context)
    {
        this.ConnectDone = false;
        this.ConnectOK = false;
        this.LoadPurchasesDone = false;
        this.LoadPurchasesOK = false;

        Activity = activity;
        Context = context;
        BillingClient.Builder b = BillingClient.NewBuilder(Context);
        // Without this the client would not accept purchases that are still being paid for;
        // QueryPurchases logs those as Pending and does not mark them owned.
        b.EnablePendingPurchases();
        billingClient = b.SetListener(this)
                .Build();
        // Asynchronous; the outcome arrives in OnBillingSetupFinished or
        // OnBillingServiceDisconnected.
        billingClient.StartConnection(this);
    }

    public void LoadSkuDetails()
    {
        // When the client is not connected, the request is skipped silently, and no retry is made
        // here.
        if(billingClient.IsReady) {
            skuList = Licenses.LicenseNames;

            var skuDetailsParams = SkuDetailsParams.NewBuilder().
                SetSkusList(skuList)
                .SetType(BillingClient.SkuType.Inapp)
                .Build();

            billingClient.QuerySkuDetails(skuDetailsParams, this);
        }
    }

    /// <summary>
    /// number is an index into skuList, so 1 selects the second name in Licenses.LicenseNames. A
    /// flow is launched for every loaded detail whose Sku equals that name. Call this only after
    /// SkuDetails is set.
    /// </summary>
    public void PurchaseNow(int number)
    {
        if (billingClient.IsReady)
        {
            foreach (var skuDetail in SkuDetails)
            {
                if (skuDetail.Sku == skuList[number])
                {
                    var skuDetails = skuDetail;
                    var billingFlowParams = BillingFlowParams.NewBuilder()
                            .SetSkuDetails(skuDetails)
                            .Build();

                    billingClient.LaunchBillingFlow(Activity, billingFlowParams);
                }
            }
        }
        else
        {
            Console.WriteLine("Billing client not ready for purchases!!!");
        }
    }

    /// <summary>
    /// All four flags go back to false, so pollers see the state as if nothing had been loaded.
    /// </summary>
    public void OnBillingServiceDisconnected()
    {
        Console.WriteLine("OnBillingServiceDisconnected DISCONNECTED");
        this.ConnectDone = false;
        this.ConnectOK = false;
        this.LoadPurchasesDone = false;
        this.LoadPurchasesOK = false;
    }

    public void OnBillingSetupFinished(BillingResult p0)
    {
        this.ConnectDone = true;
        // ConnectOK is set only on Ok. Product details are requested only then.
        if (p0.ResponseCode == BillingResponseCode.Ok)
        {
            this.ConnectOK = true;
            LoadSkuDetails();
            Console.WriteLine("OnBillingSetupFinished OK");
        }
        else
        {
            this.ConnectOK = false;
            Console.WriteLine("OnBillingSetupFinished ERROR = {0}", p0.ResponseCode);
        }
    }

    /// <summary>
    /// The purchase list p1 is ignored; QueryPurchases reads the client's own purchase list
    /// instead. ConnectDone is not touched here.
    /// </summary>
    public void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1)
    {
        this.LoadPurchasesDone = true;
        if (p0.ResponseCode == BillingResponseCode.Ok)
        {
            Console.WriteLine("OnPurchasesUpdated OK");
            QueryPurchases();
        }
        else
        {
            this.LoadPurchasesOK = false;
            Console.WriteLine("OnPurchasesUpdated ERROR = {0}", p0.ResponseCode);
        }
    }

     public void OnSkuDetailsResponse(BillingResult p0, IList<SkuDetails> p1)
    {

        // LoadPurchasesOK is set here, when details arrive, rather than in the purchase callbacks.
        if (p0.ResponseCode == BillingResponseCode.Ok)
        {
            this.LoadPurchasesOK = true;
            Console.WriteLine("OnSkuDetailsResponse OK");
            InitProductAdapter(p1);
            if (p1.Count > 0)
            {
                foreach (var skuDetail in p1)
                {
                    // Every returned product is registered with its store title and formatted
                    // price before owned states are applied.
                    Licenses.Add(skuDetail.Sku, skuDetail.Title, skuDetail.Price);
                    Console.WriteLine("Got details for: " + skuDetail.Sku);
                }
            }
            else
            {
                Console.WriteLine("Doesn't own any license!");
            }

            // Runs after registration, so SetOwned can refer to products that are already added.
            QueryPurchases();
         }
        else
        {
            Console.WriteLine("OnSkuDetailsResponse ERROR = {0}", p0.ResponseCode);
        }
    }

    public void QueryPurchases()
    {
        // Synchronous call that returns the client's current list of in-app purchases; no callback
        // is involved.
        var purchaseResult = billingClient.QueryPurchases(BillingClient.SkuType.Inapp);
        Console.WriteLine("purchaseResult.ResponseCode = {0}", purchaseResult.ResponseCode);
        foreach (var purchase in purchaseResult.PurchasesList)
        {
            if (purchase.PurchaseState == PurchaseState.Purchased)
            {
                Console.WriteLine("Purchased | sku=" + purchase.Sku);
                Licenses.SetOwned(purchase.Sku);
                // Purchases that are already acknowledged are only marked owned. Each
                // unacknowledged one is sent once per query, and its result goes to
                // OnAcknowledgePurchaseResponse.
                if (!purchase.IsAcknowledged)
                {
                    var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder()
                        .SetPurchaseToken(purchase.PurchaseToken)
                        .Build();
                    billingClient.AcknowledgePurchase(acknowledgePurchaseParams, this);
                    Console.WriteLine("Purchased | sku=  not acked" + purchase.Sku);
                }
            }
            else if (purchase.PurchaseState == PurchaseState.Pending)
            {
                Console.WriteLine("Pending | sku=" + purchase.Sku);
            }
        }
    }

    public void InitProductAdapter(IList<SkuDetails> skuDetails)
    {
        SkuDetails = skuDetails;
    }

    /// <summary>
    /// Consumes every in-app purchase returned, whatever its state. A consumed product can be
    /// bought again. Each result only reaches OnConsumeResponse, which logs it and does not change
    /// Licenses.
    /// </summary>
    public void ClearOrConsumeAllPurchases()
    {
        var purchaseResult = billingClient.QueryPurchases(BillingClient.SkuType.Inapp);
        foreach (var purchase in purchaseResult.PurchasesList)
        {
            var consumeParams = ConsumeParams.NewBuilder()
                            .SetPurchaseToken(purchase.PurchaseToken)
                            .Build();
            billingClient.Consume(consumeParams, this);
        }
    }

    public void OnConsumeResponse(BillingResult p0, string p1)
    {
        if (p0.ResponseCode == BillingResponseCode.Ok)
        {
            Console.WriteLine("OnConsumeResponse OK");
        }
        else
        {
            Console.WriteLine("OnConsumeResponse ERROR = {0}", p0.ResponseCode);
        }
    }

    public void OnAcknowledgePurchaseResponse(BillingResult p0)
    {
        if (p0.ResponseCode == BillingResponseCode.Ok)
        {
            Console.WriteLine("OnAcknowledgePurchaseResponse OK");
        }
        else
        {
            Console.WriteLine("OnAcknowledgePurchaseResponse ERROR = {0}", p0.ResponseCode);
        }
    }

}
