using System;
using System.Collections.Generic;
using DoNotSpy78.global;

namespace DoNotSpy78.model
{
    /// <summary>
    /// One tweak with its registry values and applicability data. Json.NET can build it through
    /// this parameterised constructor by matching JSON names to parameter names. It then sets the
    /// remaining properties through their setters.
    /// </summary>
    internal class RegistryTweak
    {
        /// <summary>
        /// Taken from the number before '-' in the row's id field. SaveCurrentSettings writes it as
        /// the XML ID, so it must stay stable for saved files to match.
        /// </summary>
        public int Id { get; set; }

        public Category Category { get; set; }

        /// <summary>
        ///     represents all the supported Operationg Systems.
        /// </summary>
        public SupportedSystem[] OperatingSystem { get; set; }

        /// <summary>
        ///     restart flag.
        /// </summary>
        public bool RequiresReboot { get; set; }

        /// <summary>
        ///     flag wheather warning for security settings and group policies which may
        ///     override the registry setting should be displayed.
        /// </summary>
        public bool ShowsGpoWarning { get; set; }

        /// <summary>
        /// If the row holds an undefined number, the serializer falls back to None here. The
        /// platform, product and license fields fall back to Any.
        /// </summary>
        public Recommendation Recommendation { get; set; }

        /// <summary>
        ///     main setting object encapsulating all registry changes for this setting.
        /// </summary>
        public List<RegistrySetting> RegistrySettings { get; set; }

        /// <summary>
        ///     on/off, currently enabled.
        /// </summary>
        public bool TweakEnabled { get; set; }

        /// <summary>
        ///     registry setting title, self explanatory.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     registry setting description.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     requires administrative rights.
        /// </summary>
        public bool RequiresAdminRights { get; set; }

        /// <summary>
        ///     lower Windows build number bound. "-1" = ignore this check.
        /// </summary>
        public int SupportedBuildAfter { get; set; }

        /// <summary>
        ///     upper Windows build number bound. "-1" = ignore this check.
        /// </summary>
        public int SupportedBuildBefore { get; set; }

        /// <summary>
        ///     combined result from before and after build verification.
        /// </summary>
        public bool SupportedOnThisMachine { get; set; }

        public RegistryPlatform RegistryPlatform { get; set; }

        public SupportedProduct SupportedProduct { get; set; }

        public SupportedUserLicense SupportedUserLicense { get; set; }

        /// <summary>
        /// TweakEnabled, Title, Text and SupportedOnThisMachine are not parameters here. They start
        /// false or null until set elsewhere.
        /// </summary>
        public RegistryTweak(int id, Category category, SupportedSystem[] operatingSystem,
            bool requiresReboot, bool showsGpoWarning, Recommendation recommendation,
            List<RegistrySetting> registrySettings, bool requiresAdminRights,
            int supportedBuildAfter, int supportedBuildBefore,
            RegistryPlatform registryPlatform, SupportedProduct supportedProduct,
            SupportedUserLicense supportedUserLicense)
        {
            this.Id = id;
            this.Category = category;
            this.OperatingSystem = operatingSystem;
            this.RequiresReboot = requiresReboot;
            this.ShowsGpoWarning = showsGpoWarning;
            this.Recommendation = recommendation;
            this.RegistrySettings = registrySettings;
            this.RequiresAdminRights = requiresAdminRights;
            this.SupportedBuildAfter = supportedBuildAfter;
            this.SupportedBuildBefore = supportedBuildBefore;
            this.RegistryPlatform = registryPlatform;
            this.SupportedProduct = supportedProduct;
            this.SupportedUserLicense = supportedUserLicense;
        }
    }
}
