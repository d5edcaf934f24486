using UIConfig.Classes;

#region Using directives

#endregion

namespace UIConfig {
public static class UserConfiguration {
    /// <summary>
    /// The instance is created on first access and shared afterwards.
    /// </summary>
    public static ConfigSerialized Configuration {
        get {
            if(Config != null) {
                return Config;
            }

            Config = new ConfigSerialized();
            // The recursive call now finds Config set and returns it.
            return Configuration;
        }
    }

    /// <summary>
    /// Class that handles all read/write of configuration to the XML user configurations
    /// </summary>
    private static ConfigSerialized Config;
}
}
