/*
 * Keeps all integration settings in one XML file and reads the whole file on every call. A missing
 * file reads as an empty list, so lookups return null until the first Save creates the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Fenlalio.CommonLibrary.Helpers;

namespace NextWay.Entities.Marketplace.ExternalIntegration
{
    /// <summary>
    /// The program's own store of settings: an XML file beside the running program.
    /// </summary>
    public class ExternalIntegrationSettingsRepository : IExternalIntegrationSettingsRepository
    {
        /// <summary>
        /// The path is fixed on first use and is based on the program's base directory, not the
        /// working directory.
        /// </summary>
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExternalIntegrationSettings.xml");

        public void Save(ExternalIntegrationSettings settings)
        {
            var entries = ReadAll();
            // Removing matches before adding keeps at most one entry per Name and Type, and the
            // newest save wins.
            entries.RemoveAll(e => e.Name == settings.Name && e.Type == settings.Type);
            entries.Add(settings);
            // The whole list is rewritten with no namespace, and XmlSerializer writes the password
            // bytes as base64 text.
            File.WriteAllText(FilePath, XmlHelper.SerializeEntityToXML(entries, null, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }));
        }

        public ExternalIntegrationSettings ExternalIntegrationSettingsGetByType(ExternalIntegrationSettingsGetByTypeQueryParameters parameters)
        {
            return ReadAll().Find(e => e.Name == parameters.Name && e.Type == parameters.IntegrationType);
        }

        private static List<ExternalIntegrationSettings> ReadAll()
        {
            return File.Exists(FilePath)
                ? XmlHelper.DeserializeEntityFromXML<List<ExternalIntegrationSettings>>(File.ReadAllText(FilePath))
                : new List<ExternalIntegrationSettings>();
        }
    }
}
