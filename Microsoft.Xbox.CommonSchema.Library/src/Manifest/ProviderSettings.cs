/*
 * Holds four provider options as plain strings with default values, and gives them value equality
 * so two settings objects with the same strings compare and hash alike.
 */
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xbox.CommonSchema.Library.Manifest
{
    [Serializable]
    public class ProviderSettings : IEquatable<ProviderSettings>
    {
        /// <summary>
        /// Lists named upload states with their meanings; nothing in the setters restricts
        /// UploadEnabled to these names.
        /// </summary>
        public static readonly ReadOnlyCollection<ProviderEnabledState> UploadEnabledStates =
            new ReadOnlyCollection<ProviderEnabledState>(new[]
                {
                    new ProviderEnabledState(@"OnByDefault", @"all events in the provider are enabled by default but may be disabled individually"),
                    new ProviderEnabledState(@"OffByDefault", @"all events in the provider are disabled by default but may be enabled individually"),
                    new ProviderEnabledState(@"ForceOff", @"all events in the provider are disabled regardless of the settings of the individual events"),
                    new ProviderEnabledState(@"ForceOn", @"all events in the provider are enabled regardless of the settings of the individual events"),
                });

        public ProviderSettings()
        {
            // Takes the first entry's Name, so reordering UploadEnabledStates changes the default.
            UploadEnabled = UploadEnabledStates[0].Name;
            PopulationSampleRate = "SystemDefault";
            Latency = "Normal";
            Priority = "Normal";
        }

        public string UploadEnabled { get; set; }

        public string PopulationSampleRate { get; set; }

        public string Latency { get; set; }

        public string Priority { get; set; }

        /// <summary>
        /// Combines the same four fields as Equals, a null field counting as 0; since the
        /// properties are settable, changing one after the object is used as a dictionary or set
        /// key moves its hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = (UploadEnabled != null ? UploadEnabled.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (PopulationSampleRate != null ? PopulationSampleRate.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Latency != null ? Latency.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Priority != null ? Priority.GetHashCode() : 0);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Exact type match, so an instance of a derived type never equals a base instance
            // here.
            if (obj.GetType() != GetType()) { return false; }
            return Equals((ProviderSettings)obj);
        }

        public bool Equals(ProviderSettings other)
        {
            if (other == null) { return false; }

            // Each field is compared ordinally and case-sensitively, two nulls counting as equal.
            return string.Equals(UploadEnabled, other.UploadEnabled) &&
                   string.Equals(PopulationSampleRate, other.PopulationSampleRate) &&
                   string.Equals(Latency, other.Latency) &&
                   string.Equals(Priority, other.Priority);
        }
    }
}
