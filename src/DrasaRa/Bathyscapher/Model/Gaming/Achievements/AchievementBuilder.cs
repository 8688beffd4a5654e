/*
 * Turns parsed achievement data into a runtime achievement: a name starting with the resource
 * prefix becomes a ResourceAchievement, while null data or any other name yields null.
 */
using System;

namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
    public static class AchievementBuilder
    {
        public static Achievement Build(Achievement.Base baseData)
        {
            if (baseData == null)
                return null;
            if (baseData.name.StartsWith(ResourceAchievement.achievementName, StringComparison.InvariantCulture))
                return new ResourceAchievement(baseData);
            return null;
        }
    }
}
