/*
 * Wipes local databases whenever the saved data schema version differs from the app's configured
 * version. UpgradeCheck reads the saved DataSchema. A missing, unreadable or mismatched value
 * deletes every .db file in the personal folder and saves the current version, so later checks
 * pass until the setting changes.
 */
namespace JalvaLix.Core.ApplicationServices
{
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	using Data;
	using Domain;
	using Logging;

	public class DataSchemaService : IDataSchemaService
	{
		static readonly ILog log = LogManager.GetLogger(typeof(DataSchemaService));
		readonly IApplicationSettings applicationSettings;
		readonly ISingleValueAppRepository<DataSchema> dataSchemeRepository;

		public DataSchemaService(IApplicationSettings applicationSettings)
		{
			this.dataSchemeRepository = new SingleValueAppRepository<DataSchema, DataSchemaBlob>();
			this.applicationSettings = applicationSettings;
		}

		public void UpgradeCheck()
		{
			DataSchema dataSchema = null;

			try
			{
				// A SerializationException while reading is logged and treated like no saved
				// schema, which forces the reset.
				dataSchema = this.dataSchemeRepository.Get();
			}
			catch (SerializationException ex)
			{
				log.Warn(ex);
			}

			if (dataSchema == null || dataSchema.Version != this.applicationSettings.DataSchemaVersion)
			{
				log.Debug("DataSchema mismatch, clearing local schema.");

				// reset local data
				string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				// Only files directly in the folder match *.db; subfolders are not searched.
				var files = Directory.GetFiles(directory, "*.db");

				foreach (var file in files)
				{
					log.Debug("Deleting db file [{0}].", file);
					File.Delete(file);
				}

				// save the new data schema
				dataSchema = new DataSchema { Version = this.applicationSettings.DataSchemaVersion };

				log.Debug("Saving DataSchema Version {0}.", dataSchema.Version);
				// The version is saved only after all deletes succeed, so if a delete throws, the
				// reset runs again on the next check.
				this.dataSchemeRepository.Save(dataSchema);
			}
		}
	}
}
