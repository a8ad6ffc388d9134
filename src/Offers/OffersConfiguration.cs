namespace Offers
{
    public interface IOffersConfigurationProvider
    {
        OffersConfiguration GetOffersConfiguration();
    }

    /// <summary>
    /// The offers system's configuration as its provider writes it: JSON documents, relaxed ones
    /// included.
    /// </summary>
    public class OffersConfiguration
    {
        public string ScenariosConfig { get; set; }

        public string OffersConfig { get; set; }

        public string PriceFlows { get; set; }

        public string TiersConfig { get; set; }

        public string LocaleConfig { get; set; }
    }
}
