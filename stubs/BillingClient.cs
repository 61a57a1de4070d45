// Stand-in for Google Play Billing (Android.BillingClient.Api): only the members BillingSupport calls.
// It connects, answers SKU details from its own small catalogue, and answers every billing flow unpaid.
// Nothing is ever purchased through it; only a test's own call to RecordPurchase lists a purchase.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode { Ok = 0, UserCancelled = 1, ItemUnavailable = 4, Error = 6 }

    public enum PurchaseState { UnspecifiedState = 0, Purchased = 1, Pending = 2 }

    public class BillingResult
    {
        public BillingResponseCode ResponseCode { get; set; }
    }

    public interface IPurchasesUpdatedListener { void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1); }
    public interface IBillingClientStateListener { void OnBillingServiceDisconnected(); void OnBillingSetupFinished(BillingResult p0); }
    public interface ISkuDetailsResponseListener { void OnSkuDetailsResponse(BillingResult p0, IList<SkuDetails> p1); }
    public interface IConsumeResponseListener { void OnConsumeResponse(BillingResult p0, string p1); }
    public interface IAcknowledgePurchaseResponseListener { void OnAcknowledgePurchaseResponse(BillingResult p0); }

    public class SkuDetails
    {
        public string Sku { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
    }

    public class Purchase
    {
        public string Sku { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState PurchaseState { get; set; }
        public bool IsAcknowledged { get; set; }

        public class PurchasesResult
        {
            public BillingResponseCode ResponseCode { get; set; }
            public IList<Purchase> PurchasesList { get; set; }
        }
    }

    public class SkuDetailsParams
    {
        public List<string> Skus;
        public string Type;

        public static Builder NewBuilder() { return new Builder(); }

        public class Builder
        {
            readonly SkuDetailsParams p = new SkuDetailsParams();
            public Builder SetSkusList(List<string> skus) { p.Skus = skus; return this; }
            public Builder SetType(string type) { p.Type = type; return this; }
            public SkuDetailsParams Build() { return p; }
        }
    }

    public class BillingFlowParams
    {
        public SkuDetails SkuDetails;

        public static Builder NewBuilder() { return new Builder(); }

        public class Builder
        {
            readonly BillingFlowParams p = new BillingFlowParams();
            public Builder SetSkuDetails(SkuDetails skuDetails) { p.SkuDetails = skuDetails; return this; }
            public BillingFlowParams Build() { return p; }
        }
    }

    public class AcknowledgePurchaseParams
    {
        public string PurchaseToken;

        public static Builder NewBuilder() { return new Builder(); }

        public class Builder
        {
            readonly AcknowledgePurchaseParams p = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string token) { p.PurchaseToken = token; return this; }
            public AcknowledgePurchaseParams Build() { return p; }
        }
    }

    public class ConsumeParams
    {
        public string PurchaseToken;

        public static Builder NewBuilder() { return new Builder(); }

        public class Builder
        {
            readonly ConsumeParams p = new ConsumeParams();
            public Builder SetPurchaseToken(string token) { p.PurchaseToken = token; return this; }
            public ConsumeParams Build() { return p; }
        }
    }

    public class BillingClient
    {
        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        // The store's catalogue: SKU, title, price.
        static readonly string[,] catalogue =
        {
            { "credits_starter_pack", "Credits starter pack", "$0.99" },
            { "credits_ultimate_pack", "Credits ultimate pack", "$2.99" },
            { "tweak_pack", "Tweaks pack", "$1.99" },
        };

        // The purchases the store knows of: empty unless a test records one.
        static readonly List<Purchase> purchases = new List<Purchase>();

        public static void RecordPurchase(string sku)
        {
            purchases.Add(new Purchase { Sku = sku, PurchaseToken = "token-" + sku, PurchaseState = PurchaseState.Purchased });
        }

        IPurchasesUpdatedListener listener;

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Android.Content.Context context) { return new Builder(); }

        public class Builder
        {
            readonly BillingClient client = new BillingClient();
            public Builder EnablePendingPurchases() { return this; }
            public Builder SetListener(IPurchasesUpdatedListener listener) { client.listener = listener; return this; }
            /// <summary>
            /// Build checks nothing here; Play Billing's Build throws when no listener was set or
            /// pending purchases were not enabled.
            /// </summary>
            public BillingClient Build() { return client; }
        }

        static BillingResult Result(BillingResponseCode code) { return new BillingResult { ResponseCode = code }; }

        public void StartConnection(IBillingClientStateListener stateListener)
        {
            // Ready and answered at once, inside this call; Play Billing connects asynchronously
            // and calls back later, and may report an error.
            IsReady = true;
            stateListener.OnBillingSetupFinished(Result(BillingResponseCode.Ok));
        }

        public void QuerySkuDetails(SkuDetailsParams skuParams, ISkuDetailsResponseListener responseListener)
        {
            var details = new List<SkuDetails>();
            // Answers from the fixed catalogue and ignores Type, where Play Billing asks the store
            // for SKUs of that type; an SKU not in the catalogue is left out of the list.
            for (int i = 0; i < catalogue.GetLength(0); i++)
            {
                if (skuParams.Skus.Contains(catalogue[i, 0]))
                    details.Add(new SkuDetails { Sku = catalogue[i, 0], Title = catalogue[i, 1], Price = catalogue[i, 2] });
            }
            responseListener.OnSkuDetailsResponse(Result(BillingResponseCode.Ok), details);
        }

        // The buyer never pays here: every billing flow ends cancelled.
        public BillingResult LaunchBillingFlow(Android.App.Activity activity, BillingFlowParams flowParams)
        {
            // The listener hears back before this method returns; in Play Billing it is called
            // later, once the purchase screen closes.
            listener.OnPurchasesUpdated(Result(BillingResponseCode.UserCancelled), null);
            return Result(BillingResponseCode.Ok);
        }

        public Purchase.PurchasesResult QueryPurchases(string skuType)
        {
            // skuType is ignored, and every recorded purchase comes back, in a new list, so a
            // caller that changes it leaves the record as it was.
            return new Purchase.PurchasesResult { ResponseCode = BillingResponseCode.Ok, PurchasesList = new List<Purchase>(purchases) };
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams ackParams, IAcknowledgePurchaseResponseListener ackListener)
        {
            foreach (var purchase in purchases)
            {
                if (purchase.PurchaseToken == ackParams.PurchaseToken)
                    purchase.IsAcknowledged = true;
            }
            ackListener.OnAcknowledgePurchaseResponse(Result(BillingResponseCode.Ok));
        }

        public void Consume(ConsumeParams consumeParams, IConsumeResponseListener consumeListener)
        {
            purchases.RemoveAll(p => p.PurchaseToken == consumeParams.PurchaseToken);
            consumeListener.OnConsumeResponse(Result(BillingResponseCode.Ok), consumeParams.PurchaseToken);
        }
    }
}
