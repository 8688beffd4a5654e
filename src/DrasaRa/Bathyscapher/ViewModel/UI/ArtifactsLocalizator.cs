/*
 * Builds the localized description text for an artifact, picking a formatter by the artifact's
 * name. For every artifact, the localized string for its name is used as a format template. For
 * the speed and extract artifacts, {0} is filled with the effect power and {1} with a time string.
 * For the resource artifact, {0} is filled with a resource name taken from its first effect and
 * {1} with a price percentage. Any other name returns the localized template unchanged, and a null
 * artifact returns null.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;


namespace DrasaRa.Bathyscapher.ViewModel.UI
{
    internal static class ArtifactsLocalizator
    {
        private const string speedArtifactName = "SPEED_ARTIFACT_TMP";
        private const string extractArtifactName = "EXTRACT_ARTIFACT_TMP";
        private const string resourceArtifactName = "RESOURCE_ARTIFACT";


        /// <summary>
        /// Returns null for a null artifact before any lookup. The two factories are only read on
        /// the resource-artifact branch, so other callers can pass null for them.
        /// </summary>
        public static string GetDescription(Artifact artifact, EffectsFactory eFactory, ResourceFactory rFactory)
        {
            if (artifact == null)
            {
                return null;
            }

            switch (artifact.Name)
            {
                case speedArtifactName:
                    return GenerateSpeedDescription(artifact);
                case extractArtifactName:
                    return GenerateExtractDescription(artifact);
                case resourceArtifactName:
                    return GenerateResourceDescription(artifact, eFactory, rFactory);
                default:
                    return GenerateDefaultDescription(artifact);
            }
        }


        private static string GenerateSpeedDescription(Artifact artifact)
        {
            string description = GenerateDefaultDescription(artifact);

            // The "0." format prints a whole number with no fractional digits, so an effectPower
            // of 12.4 gives "12".
            string power = artifact.baseData.effectPower.ToString("0.");
            string time = LocalizationUtils.Instance.GetTimeString(artifact.baseData.effectTime);

            return string.Format(description, power, time);
        }

        private static string GenerateExtractDescription(Artifact artifact)
        {
            string description = GenerateDefaultDescription(artifact);

            string power = artifact.baseData.effectPower.ToString("0.");
            string time = LocalizationUtils.Instance.GetTimeString(artifact.baseData.effectTime);

            return string.Format(description, power, time);
        }

        private static string GenerateResourceDescription(Artifact artifact, EffectsFactory eFactory, ResourceFactory rFactory)
        {
            string description = GenerateDefaultDescription(artifact);

            // Only the first effect id is used, so the effects list must hold at least one entry
            // or indexing throws.
            int effectId = artifact.baseData.effects[0];
            var effectBase = eFactory.GetBaseById(effectId);

            // Strips the known prefix and suffix so only the resource id digits remain; for
            // example "EFFECT_RES_STORAGE_7_SELL_PRICE" becomes "7". int.Parse throws if what
            // remains is not an integer.
            string resNameLocKey = effectBase.name.Replace("EFFECT_RES_STORAGE_", string.Empty);
            resNameLocKey = resNameLocKey.Replace("_SELL_PRICE", string.Empty);

            int resId = int.Parse(resNameLocKey);
            var resBase = rFactory.GetBaseById(resId);
            // An unknown resource id leaves the name null, and string.Format then inserts an empty
            // string for {0}.
            string resourceName = resBase == null ? null : resBase.name;

            if (resourceName != null)
            {
                resourceName = LocalizationUtils.Instance.GetString(resourceName);
            }

            // effectPower acts as a price multiplier: 1.25 gives (0.25 * 100) = 25, shown as "25".
            string price = ((artifact.baseData.effectPower - 1) * 100).ToString("0.");

            return string.Format(description, resourceName, price);
        }

        /// <summary>
        /// The artifact's Name doubles as its localization key.
        /// </summary>
        private static string GenerateDefaultDescription(Artifact artifact)
        {
            return LocalizationUtils.Instance.GetString(artifact.Name);
        }
    }
}
