/*
 * Gives one place to read run settings. Log file, log level, data folder and config path come
 * straight from application settings. The four database values look first in a dictionary passed
 * to ApplyDatabaseSettings and fall back to application settings key by key. That dictionary is
 * process-wide static state, so ApplyDatabaseSettings must run before DatabaseConnectionString is
 * read if configuration-file values are to take effect.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Aras.Tools.I18N.ExpImpMLData.Properties;

namespace Aras.Tools.I18N.ExpImpMLData
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal static class Environment
    {
        /// <summary>
        /// Null until ApplyDatabaseSettings runs; only the keys "db", "server", "login" and "pwd"
        /// are read from it.
        /// </summary>
        private static IDictionary _databaseSettings;

        public static string LogFile
        {
            get
            { return Settings.Default.log_file; }
        }

        public static string LogLevel
        {
            get
            {
                return Settings.Default.log_level;
            }
        }

        public static string DataFolder
        {
            get
            {
                return Settings.Default.folder;
            }
        }

        public static void ApplyDatabaseSettings(IDictionary dbSettings)
        {
            // Keeps the reference as given and replaces any earlier one; passing null sends every
            // database property back to application settings.
            _databaseSettings = dbSettings;
        }

        public static string DatabaseName
        {
            get
            {
                // Each key is checked on its own, so a dictionary holding only "server" overrides
                // the server while the other three values still come from Settings.
                if (_databaseSettings != null && _databaseSettings.Contains("db"))
                {
                    return _databaseSettings["db"].ToString();
                }
                else
                {
                    return Settings.Default.db;
                }
            }
        }

        public static string SqlServerName
        {
            get
            {
                if (_databaseSettings != null && _databaseSettings.Contains("server"))
                {
                    return _databaseSettings["server"].ToString();
                }
                else
                {
                    return Settings.Default.server;
                }
            }
        }

        public static string SqlServerLogin
        {
            get
            {
                if (_databaseSettings != null && _databaseSettings.Contains("login"))
                {
                    return _databaseSettings["login"].ToString();
                }
                else
                {
                    return Settings.Default.login;
                }
            }
        }

        public static string SqlServerPassword
        {
            get
            {
                if (_databaseSettings != null && _databaseSettings.Contains("pwd"))
                {
                    return _databaseSettings["pwd"].ToString();
                }
                else
                {
                    return Settings.Default.pwd;
                }
            }
        }

        public static string DatabaseConnectionString
        {
            get
            {
                // Values are inserted as they are, e.g. server "srv", login "usr", password "pw",
                // database "db1" give "server=srv;uid=usr;pwd=pw;database=db1".
                return String.Format(CultureInfo.InvariantCulture, "server={0};uid={1};pwd={2};database={3}", SqlServerName, SqlServerLogin, SqlServerPassword, DatabaseName);
            }
        }

        public static string ConfigurationFilePath
        {
            get { return Settings.Default.config_file; }
        }

        internal static string DefaultLanguageCode
        {
            // Fixed code for the default language, whose columns carry no suffix elsewhere in the
            // tool.
            get { return "en"; }
        }
    }
}
