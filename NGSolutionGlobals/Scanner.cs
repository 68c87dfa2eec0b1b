using System.Collections.Generic;

namespace NGSolutionGlobals
{
    /// <summary>
    /// The configuration model of a scanner: a configuration's name, the models it is for and its
    /// options, keyed by option id.
    /// </summary>
    public class Scanner
    {
        /// <summary>Models the configuration is for (compared case-insensitively).</summary>
        public List<string> SupportedModels { get; set; } = new List<string>();

        public GlobalEnumerations.ScannerObjectStates State { get; set; }

        /// <summary>Configuration options, keyed by option id.</summary>
        public Dictionary<string, ConfigOption> ConfigOptionsDictionary { get; set; } = new Dictionary<string, ConfigOption>();
    }

    /// <summary>
    /// One configuration option.
    /// </summary>
    public class ConfigOption
    {
        public ConfigOptionValue CurrentValue { get; set; } = new ConfigOptionValue();
    }

    /// <summary>
    /// The value of a configuration option.
    /// </summary>
    public class ConfigOptionValue
    {
        public string Value { get; set; } = "";
    }
}
