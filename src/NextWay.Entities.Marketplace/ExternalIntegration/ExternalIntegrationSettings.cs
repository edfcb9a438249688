using Fenlalio.CommonLibrary.Entities.Common;

namespace NextWay.Entities.Marketplace.ExternalIntegration
{
    public enum IntegrationTypeEnum
    {
        TAOWebService
    }

    /// <summary>
    /// The settings that reach an external service: its endpoint and the credentials to log in.
    /// </summary>
    public class ExternalIntegrationSettings
    {
        private static IExternalIntegrationSettingsRepository repository;

        /// <summary>
        /// The repository the settings are saved to and read from; the program's own store
        /// when none is assigned.
        /// </summary>
        public static IExternalIntegrationSettingsRepository Repository
        {
            get { return repository ?? new ExternalIntegrationSettingsRepository(); }
            set { repository = value; }
        }

        public IntegrationTypeEnum Type { get; set; }

        public string Name { get; set; }

        public string CompanyCode { get; set; }

        public BaseStateEnum ActivationState { get; set; }

        public string EndpointURL { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The password as its UTF-8 bytes.
        /// </summary>
        public byte[] Password { get; set; }

        public void Persist()
        {
            Repository.Save(this);
        }
    }

    public class ExternalIntegrationSettingsGetByTypeQueryParameters
    {
        public string Name { get; set; }

        public IntegrationTypeEnum IntegrationType { get; set; }
    }

    public interface IExternalIntegrationSettingsRepository
    {
        /// <summary>
        /// Replaces the entry with the same Name and Type, or adds it.
        /// </summary>
        void Save(ExternalIntegrationSettings settings);

        /// <summary>
        /// Returns the entry whose Name and Type match the parameters, or null.
        /// </summary>
        ExternalIntegrationSettings ExternalIntegrationSettingsGetByType(ExternalIntegrationSettingsGetByTypeQueryParameters parameters);
    }
}
