/*
 * Per-user settings of the tool, stored and read through the ApplicationSettingsBase indexer under
 * each property's name. One shared, synchronized instance is exposed as Default, and the casts in
 * the getters rely on each stored value having the property's type.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using VistaDB;

namespace DBASampleTool.Properties
{
    /// <summary>
    /// The tool's own settings, kept between runs: the window's place, the access mode and the recent databases.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its values can be read and written from more than one
        /// thread.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default text is turned into an empty Rectangle at (0, 0) by the Rectangle type
        /// converter.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0, 0, 0, 0")]
        public Rectangle WindowBounds
        {
            get { return (Rectangle)this["WindowBounds"]; }
            set { this["WindowBounds"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("NonexclusiveReadWrite")]
        public VistaDBDatabaseOpenMode AccessMode
        {
            get { return (VistaDBDatabaseOpenMode)this["AccessMode"]; }
            set { this["AccessMode"] = value; }
        }

        /// <summary>
        /// Unlike the two settings above, this one has no default value attribute.
        /// </summary>
        [UserScopedSetting]
        public StringCollection RecentDatabases
        {
            get { return (StringCollection)this["RecentDatabases"]; }
            set { this["RecentDatabases"] = value; }
        }
    }
}
