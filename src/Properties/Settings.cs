namespace farma2sql.Properties {
    
    // Mono's settings provider does not take FarmaDatiConnectionString from the connectionStrings
    // section, as .NET Framework's does: this takes it from there, so that Program's connection and
    // the table adapters open the same database.
    internal sealed partial class Settings {
        
        public Settings() {
            this.SettingsLoaded += (sender, e) => {
                global::System.Configuration.ConnectionStringSettings connection =
                    global::System.Configuration.ConfigurationManager.ConnectionStrings["farma2sql.Properties.Settings.FarmaDatiConnectionString"];
                if (connection != null)
                    this["FarmaDatiConnectionString"] = connection.ConnectionString;
            };
        }
    }
}
