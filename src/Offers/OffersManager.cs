/*
 * Once the bridge reports ready, reads scenarios and offers from the configuration provider; then,
 * at an entry point, it picks one offer and reports it through the bridge. Entry points are looked
 * up by the ScenarioLocation's name, and the private classes mirror the JSON shape so the
 * serializer can fill them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The offers scenarios' entry points.
/// </summary>
public enum ScenarioLocation
{
    Unpause
}

namespace Offers
{
    public class OffersManager : BaseGenericSingleton<OffersManager>
    {
        private class ScenariosData
        {
            public Dictionary<string, EntryPoint> entryPoints;
        }

        private class EntryPoint
        {
            public Dictionary<string, string[][]> scenarios;
            /// <summary>
            /// Category name to variant name to groups of offer ids; EnterToOfferLocation reads
            /// only the "default" variant.
            /// </summary>
            public Dictionary<string, Dictionary<string, string[][]>> offersCategories;
        }

        private class OffersData
        {
            public Dictionary<string, OfferItem> items;
        }

        private class OfferItem
        {
            public string category;
            public UiData ui_data;
        }

        private class UiData
        {
            public string asset_bundle;
        }

        private ScenariosData scenarios;
        private OffersData offers;

        /// <summary>
        /// Handed in by the start: the bridge.
        /// </summary>
        public IOffersConfigurationProvider ConfigurationProvider { get; set; }

        public bool Initialized { get; private set; }

        /// <summary>
        /// The bundles that hold the offers' popups.
        /// </summary>
        public IList<string> AssetBundles
        {
            // Reads offers, so it is valid only after Start has run; items without ui_data are
            // skipped, and each bundle is listed once.
            get { return offers.items.Values.Where(i => i.ui_data != null).Select(i => i.ui_data.asset_bundle).Distinct().ToList(); }
        }

        protected IEnumerator Start()
        {
            // Polls once per frame until the bridge is ready; ConfigurationProvider must be set by
            // then.
            while (!SlibBridge.IsComponentReady())
                yield return null;

            var configuration = ConfigurationProvider.GetOffersConfiguration();
            var serializer = new JSONSerializer();
            scenarios = serializer.Deserialize<ScenariosData>(configuration.ScenariosConfig);
            offers = serializer.Deserialize<OffersData>(configuration.OffersConfig);
            Initialized = true;
            Logger.LogFormat("Offers initialized: {0} offers", "OFFERS", offers.items.Count);
        }

        /// <summary>
        /// Takes the location's first scenario and reports the first offer of its categories' default
        /// variant that the offers configuration holds.
        /// </summary>
        public void EnterToOfferLocation(ScenarioLocation location, int converted)
        {
            EntryPoint entryPoint;
            // Before Start finishes, or for an entry point the scenarios do not name, nothing is
            // reported.
            if (!Initialized || !scenarios.entryPoints.TryGetValue(location.ToString(), out entryPoint))
                return;

            var scenario = entryPoint.scenarios.First();
            foreach (var category in scenario.Value.SelectMany(c => c))
            {
                // Flattens the default variant's groups in order and takes the first id present in
                // offers.items; e.g. groups [[a,b],[c]] with only b configured yield b. The lookup
                // requires each category to be listed with a default variant.
                var offerId = entryPoint.offersCategories[category]["default"].SelectMany(o => o).FirstOrDefault(offers.items.ContainsKey);
                if (offerId != null)
                {
                    Logger.LogFormat("Offer {0} at {1} ({2})", "OFFERS", offerId, location, scenario.Key);
                    // Reports at most one offer per call: the first category that yields an id
                    // wins.
                    SlibBridge.SendOfferEvent(offers.items[offerId].category, offerId, location.ToString(), converted);
                    return;
                }
            }
        }
    }
}
