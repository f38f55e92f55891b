/*
 * Reads and writes the appSettings section of a .NET configuration file, either the running
 * executable's own config or a file at a given path. ConfigManager opens the file once in its
 * constructor and keeps the loaded Configuration object. UpdateSetting writes each non-empty
 * argument into its key, then saves and refreshes, and GetProperty reads one key back from the
 * same object. Failures come back as a false result with a message in OperationStatus, or as an
 * empty string, rather than as exceptions.
 */
using System;
using System.Configuration;
namespace ManageHoliday
{
	/// <summary>
	/// Key names as constants; UpdateSetting uses literal strings with the same text, and
	/// StartDate, EndDate and the four holiday hour keys have no parameter there, so they can only
	/// be read through GetProperty.
	/// </summary>
	public class ConfigKeys
	{
		public const string Server = "Server";
		public const string Admin = "Admin";
		public const string Password = "Password";
		public const string ServiceUrl = "ServiceUrl";
		public const string ExchangeVersion = "ExchangeVersion";
		public const string PeopleApiKey = "PeopleApiKey";
		public const string TimeZone = "TimeZone";
		public const string Interval = "Interval";
		public const string StartDate = "StartDate";
		public const string EndDate = "EndDate";
		public const string DaysInPast = "DaysInPast";
		public const string DaysAhead = "DaysAhead";
		public const string HolidayStartHourAM = "HolidayStartHourAM";
		public const string HolidayEndHourAM = "HolidayEndHourAM";
		public const string HolidayStartHourPM = "HolidayStartHourPM";
		public const string HolidayEndHourPM = "HolidayEndHourPM";
		public const string AuthMethod = "AuthMethod";
		public const string TenantId = "TenantId";
		public const string ClientId = "ClientId";
		public const string ClientSecret = "ClientSecret";
	}

	class ConfigManager
	{			// This section will access the service config file
		// and allow us to edit the service configuration information
		private System.Configuration.Configuration _configuration;
		/// <summary>
		/// An empty path selects the executable's own config file.
		/// </summary>
		private readonly string _configFilePath = "";

		/// <summary>
		/// Holds the message of the last exception caught by UpdateSetting; it is not cleared on
		/// success, so it only means something right after a false return.
		/// </summary>
		public string OperationStatus { get; private set; } = "";

		public ConfigManager(string configFilePath = "")
		{
			_configFilePath = configFilePath;
			InitializeConfig();
		}

		private void InitializeConfig()
		{

			// A null or empty path opens the exe's config, while any other path is mapped so that
			// any .config file can be opened as if it belonged to an executable.
			if (string.IsNullOrEmpty(_configFilePath))
			{
				_configuration = ConfigurationManager.OpenExeConfiguration(
 					ConfigurationUserLevel.None);
			}
			else
			{
				// This mapping enables the reading of the mapped file
				ExeConfigurationFileMap map = new ExeConfigurationFileMap()
				{
					ExeConfigFilename = _configFilePath
				};
				_configuration = ConfigurationManager.OpenMappedExeConfiguration(
					map, ConfigurationUserLevel.None);
			}

			// Makes the static ConfigurationManager.AppSettings reread the file on its next use;
			// _configuration is a separately loaded copy.
			ConfigurationManager.RefreshSection("appSettings");
		}

		/// <summary>
		/// A null or empty argument is skipped and leaves the stored value untouched, so this
		/// method cannot clear a setting. Existing keys are overwritten and missing ones are added.
		/// Returns true only if every step including Save succeeded; because Save comes last, an
		/// exception earlier on writes nothing to disk.
		/// </summary>
		public bool UpdateSetting(string server, string admin, string pswd, 
		  string serviceUrl, string version, string apiKey, 
		  string tz, string interval, string daysInPast, string daysAhead,
		  string authMethod, string clientId, string tenantId, string clientSecret)
		{
			// Updates specific keys in the config settings
			bool ret = false;
			try
			{
				if (!String.IsNullOrEmpty(tz))
				{  
					if (_configuration.AppSettings.Settings["TimeZone"] == null)
						_configuration.AppSettings.Settings.Add("TimeZone", tz);
					else
						_configuration.AppSettings.Settings["TimeZone"].Value = tz;
				}
		
				if (!String.IsNullOrEmpty(server))
				{  
					if (_configuration.AppSettings.Settings["Server"] == null)
						_configuration.AppSettings.Settings.Add("Server", server);
					else
						_configuration.AppSettings.Settings["Server"].Value = server;
				}

				if (!String.IsNullOrEmpty(admin))
				{
					if (_configuration.AppSettings.Settings["Admin"] == null)
						_configuration.AppSettings.Settings.Add("Admin", admin);
					else
						_configuration.AppSettings.Settings["Admin"].Value = admin;
				}

				if (!String.IsNullOrEmpty(pswd))
				{
					if (_configuration.AppSettings.Settings["Password"] == null)
						_configuration.AppSettings.Settings.Add("Password", pswd);
					else
						_configuration.AppSettings.Settings["Password"].Value = pswd;
				}

				if (!String.IsNullOrEmpty(serviceUrl))
				{
					if (_configuration.AppSettings.Settings["ServiceUrl"] == null)
						_configuration.AppSettings.Settings.Add("ServiceUrl", serviceUrl);
					else
						_configuration.AppSettings.Settings["ServiceUrl"].Value = serviceUrl;
				}

				if (!String.IsNullOrEmpty(version))
				{
					if (_configuration.AppSettings.Settings["ExchangeVersion"] == null)
						_configuration.AppSettings.Settings.Add("ExchangeVersion", version);
					else
						_configuration.AppSettings.Settings["ExchangeVersion"].Value = version;
				}

				if (!String.IsNullOrEmpty(apiKey))
				{
					if (_configuration.AppSettings.Settings["PeopleApiKey"] == null)
						_configuration.AppSettings.Settings.Add("PeopleApiKey", apiKey);
					else
						_configuration.AppSettings.Settings["PeopleApiKey"].Value = apiKey;
				}

				if (!String.IsNullOrEmpty(interval))
				{
					// Keeps only the text before the first dot without rounding, so "15.5" becomes
					// "15" and "." becomes an empty string, which is then stored.
					if (interval.Contains("."))
					{
						interval = interval.Substring(0, interval.IndexOf("."));
					}

					if (_configuration.AppSettings.Settings["Interval"] == null)
						_configuration.AppSettings.Settings.Add("Interval", interval);
					else
						_configuration.AppSettings.Settings["Interval"].Value = interval;
				}

				if (!String.IsNullOrEmpty(daysInPast))
				{
					if (_configuration.AppSettings.Settings["DaysInPast"] == null)
						_configuration.AppSettings.Settings.Add("DaysInPast", daysInPast);
					else
						_configuration.AppSettings.Settings["DaysInPast"].Value = daysInPast;
				}

				if (!String.IsNullOrEmpty(daysAhead))
				{
					if (_configuration.AppSettings.Settings["DaysAhead"] == null)
						_configuration.AppSettings.Settings.Add("DaysAhead", daysAhead);
					else
						_configuration.AppSettings.Settings["DaysAhead"].Value = daysAhead;
				}

				if (!String.IsNullOrEmpty(authMethod))
				{
					if (_configuration.AppSettings.Settings["AuthMethod"] == null)
						_configuration.AppSettings.Settings.Add("AuthMethod", authMethod);
					else
						_configuration.AppSettings.Settings["AuthMethod"].Value = authMethod;
				}

				if (!String.IsNullOrEmpty(tenantId))
				{
					if (_configuration.AppSettings.Settings["TenantId"] == null)
						_configuration.AppSettings.Settings.Add("TenantId", tenantId);
					else
						_configuration.AppSettings.Settings["TenantId"].Value = tenantId;
				}

				if (!String.IsNullOrEmpty(clientId))
				{
					if (_configuration.AppSettings.Settings["ClientId"] == null)
						_configuration.AppSettings.Settings.Add("ClientId", clientId);
					else
						_configuration.AppSettings.Settings["ClientId"].Value = clientId;
				}
				if (!String.IsNullOrEmpty(clientSecret))
				{
					if (_configuration.AppSettings.Settings["ClientSecret"] == null)
						_configuration.AppSettings.Settings.Add("ClientSecret", clientSecret);
					else
						_configuration.AppSettings.Settings["ClientSecret"].Value = clientSecret;
				}
				// Writes only the elements changed in memory; if the file cannot be written, the
				// exception is caught below and the method returns false.
				_configuration.Save(ConfigurationSaveMode.Modified);
				// Without this refresh, code that reads ConfigurationManager.AppSettings in this
				// process would still see the old values.
				ConfigurationManager.RefreshSection("appSettings");
				ret = true;
			}
			catch (Exception e)
			{
				OperationStatus = e.Message;
			}
			return ret;
		}


		/// <summary>
		/// Returns the value of a key, or "" when the key is absent: the indexer gives null for a
		/// missing key, so reading Value throws and the catch leaves ret empty. An unset key and a
		/// key set to "" therefore look the same to the caller.
		/// </summary>
		public string GetProperty(string key)
		{
			string ret = "";
			try
			{
				ret = _configuration.AppSettings.Settings[key].Value;
			}
			catch
			{
				// return empty string if 
				// the config setting isn't set
			}
			return ret;
		}

	}
}
