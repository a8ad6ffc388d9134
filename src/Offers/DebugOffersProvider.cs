/*
 * Fixed UI data for sixteen offers spread over three bundles: offers_ads, offers_coins and
 * offers_extra. Every getter calls UiData with a literal popup name and bundle name, so the
 * concatenated output needs no escaping to stay valid JSON.
 */
namespace Offers
{
    /// <summary>
    /// The built-in offers' UI data: each getter returns one complete JSON object naming the offer's
    /// popup and the asset bundle that holds it.
    /// </summary>
    public static class DebugOffersProvider
    {
        /// <summary>
        /// The five ad offers all point at offers_ads.
        /// </summary>
        public static string GetAdOffer() { return UiData("AdOfferPopup", "offers_ads"); }

        public static string GetAdVideoReturn() { return UiData("AdVideoReturnPopup", "offers_ads"); }

        public static string GetAdVideoWithMultiplier() { return UiData("AdVideoMultiplierPopup", "offers_ads"); }

        public static string GetAdVideoWithReward() { return UiData("AdVideoRewardPopup", "offers_ads"); }

        public static string GetAdInterstitial() { return UiData("AdInterstitialPopup", "offers_ads"); }

        /// <summary>
        /// The four coin offers all point at offers_coins.
        /// </summary>
        public static string GetBuyCoinsOffer() { return UiData("BuyCoinsPopup", "offers_coins"); }

        public static string GetFirstDayOffer() { return UiData("FirstDayOfferPopup", "offers_coins"); }

        public static string GetDoubleYourPurchaseOffer() { return UiData("DoubleYourPurchasePopup", "offers_coins"); }

        public static string GetEvenMoreCoins() { return UiData("EvenMoreCoinsPopup", "offers_coins"); }

        /// <summary>
        /// The seven extra offers each have their own popup but share offers_extra.
        /// </summary>
        public static string GetExtraOfferPrince() { return UiData("ExtraOfferPrincePopup", "offers_extra"); }

        public static string GetExtraOfferLakshmi() { return UiData("ExtraOfferLakshmiPopup", "offers_extra"); }

        public static string GetExtraOfferWizard() { return UiData("ExtraOfferWizardPopup", "offers_extra"); }

        public static string GetExtraOfferZeus() { return UiData("ExtraOfferZeusPopup", "offers_extra"); }

        public static string GetExtraOfferMaya() { return UiData("ExtraOfferMayaPopup", "offers_extra"); }

        public static string GetExtraOfferRome() { return UiData("ExtraOfferRomePopup", "offers_extra"); }

        public static string GetExtraOfferAsgard() { return UiData("ExtraOfferAsgardPopup", "offers_extra"); }

        private static string UiData(string popup, string assetBundle)
        {
            // UiData("AdOfferPopup", "offers_ads") gives {"popup" : "AdOfferPopup", "asset_bundle"
            // : "offers_ads"}; asset_bundle is the key that OffersManager's UiData field reads.
            return "{\"popup\" : \"" + popup + "\", \"asset_bundle\" : \"" + assetBundle + "\"}";
        }
    }
}
