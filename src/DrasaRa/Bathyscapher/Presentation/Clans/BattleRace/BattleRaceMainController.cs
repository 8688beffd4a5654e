/*
 * Lays out a battle's clans on a horizontal race track as positions from 0 to 1 around the user's
 * clan, and marks clans too far ahead or behind as out of range. The positions go to the
 * positioning controller and the clan ids go to the race icons. Inject must run first, because it
 * sets the core and the track scale that SetupRoad reads. Icons are matched to clans by list index
 * during layout and by clan id when clan details load.
 */
using System;
using TorroLor.Clans;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Clans.BattleRace
{
    [RequireComponent(typeof(BattleRaceBackgroundController))]
    [RequireComponent(typeof(BattleRacePositioningController))]
    public class BattleRaceMainController : MonoBehaviour
    {
        private const string milesToCenterKey = "race_miles_to_center";
        private const float defaultMilesToCenter = 10f;

        /// <summary>
        /// This is static, so only the first Inject reads the track scale from the battle defaults,
        /// and every instance shares that value from then on.
        /// </summary>
        private static float? milesToCenterCommon;

        [SerializeField]
        private BattleRaceIcon[] raceIcons;

        private ClanCore core;
        private float milesToCenter;

        private BattleRaceBackgroundController _backgroundControl;
        private BattleRacePositioningController _positionControl;

        private BattleRaceBackgroundController BackgroundControl
            => _backgroundControl ?? (_backgroundControl = GetComponent<BattleRaceBackgroundController>());
        private BattleRacePositioningController PositionControl
            => _positionControl ?? (_positionControl = GetComponent<BattleRacePositioningController>());

        internal void Inject(ClanCore core, BattleEvent.Defaults battleDefaults, PredefinedIconsContainer clanIcons)
        {
            this.core = core;
            if (!milesToCenterCommon.HasValue)
            {
                milesToCenterCommon = battleDefaults.GetAdditionalFloat(milesToCenterKey, defaultMilesToCenter);
            }
            milesToCenter = milesToCenterCommon.Value;

            foreach (var rate in raceIcons)
            {
                rate.Inject(clanIcons);
            }
        }

        internal void OnClanLoaded(Clan clan)
        {
            foreach (var route in raceIcons)
            {
                // The loop stops at the first icon whose id matches, so each loaded clan fills at
                // most one icon.
                if (route.SetupClan(clan))
                {
                    break;
                }
            }
        }

        public void SetupRoad(System.Collections.Generic.IList<ClanData> clansData)
        {
            // Finds the user's clan by its index in the list; if it is absent, the road and icons
            // are left unchanged.
            var clanIndex = -1;
            var clanFound = false;
            foreach (var data in clansData)
            {
                clanIndex++;
                if (core.State.IsUserClan(data.id))
                {
                    clanFound = true;
                    break;
                }
            }
            //clan not found
            if (!clanFound || clanIndex < 0 || clansData.Count <= clanIndex)
            {
                return;
            }

            var userClanData = clansData[clanIndex];

            // Startup mode applies when the user's score is below the track scale. With a scale of
            // 10, a score of 4 places the user at 4 / 20 = 0.2, while any score of 10 or more
            // centers the user at 0.5.
            var onStartup = userClanData.Score < milesToCenterCommon;
            BackgroundControl.SetMode(onStartup);
            var clansPosition = new float[clansData.Count];
            //startup mode
            if (userClanData.Score < milesToCenterCommon)
            {
                clansPosition[clanIndex] = (float)(userClanData.Score / (milesToCenterCommon * 2f)).Value;
            }
            else
            {
                clansPosition[clanIndex] = 0.5f;
            }
            //range
            var rangeLeft = clansPosition[clanIndex] * 2f * milesToCenter;
            var rangeRight = (1f - clansPosition[clanIndex]) * 2f * milesToCenter;
            //calc position for all clans
            for (int i = 0; i < clansPosition.Length; i++)
            {
                //skip player clan
                if (i == clanIndex)
                {
                    continue;
                }

                var data = clansData[i];

                var diffScore = data.Score - userClanData.Score;
                var outOfRange = false;
                float position;
                // Equal scores take the right-hand branch and land on the user's position.
                if (diffScore < 0d)
                {
                    outOfRange = -diffScore > rangeLeft;
                    position = outOfRange
                        ? 0f
                        : CalculateOtherClanLeftPoint(userClanData.Score, data.Score, clansPosition[clanIndex]);
                }
                else
                {
                    outOfRange = diffScore > rangeRight;
                    position = outOfRange
                        ? 1f
                        : CalculateOtherClanRightPoint(userClanData.Score, data.Score, clansPosition[clanIndex]);
                }
                clansPosition[i] = position;
                //Setup road point for clan
                if (i >= 0 && i < raceIcons.Length)
                {
                    // Icons are indexed like clansData; clans past the icon count still get a
                    // position but no icon.
                    raceIcons[i].SetupBasicData(data.id, outOfRange, false);
                }
            }
            //prepare user clan point
            if (clanIndex < raceIcons.Length)
            {
                // The user's icon is always in range and styled as the player's.
                raceIcons[clanIndex].SetupBasicData(userClanData.id, false, true);
            }
            //Setup road background
            PositionControl.SetupPositions(clansPosition, onStartup);
        }

        /// <summary>
        /// In-range results stay within 0 to 1, because the range check limits the score difference
        /// to the space left on that side.
        /// </summary>
        private float CalculateOtherClanLeftPoint(
            double playerClanScore,
            double otherClanScore,
            float playerClanPos)
        {
            if (playerClanScore == 0d)
            {
                return 0f;
            }

            return CalculateOtherClanPoint(playerClanScore, otherClanScore, playerClanPos);
        }

        private float CalculateOtherClanRightPoint(
            double playerClanScore,
            double otherClanScore,
            float playerClanPos)
        {
            // With a user score of 0, the user sits at 0 and the point is the other clan's score
            // over the full track, for example 6 / 20 = 0.3.
            if (playerClanScore == 0d)
            {
                return (float)(otherClanScore / (milesToCenterCommon * 2d)).Value;
            }

            return CalculateOtherClanPoint(playerClanScore, otherClanScore, playerClanPos);
        }

        private float CalculateOtherClanPoint(
            double playerClanScore,
            double otherClanScore,
            float playerClanPos)
        {
            // Offsets the player's position by the score difference over a track of 2 * milesToCenter;
            // with 10, a player at 0.5 puts a clan 5 points ahead at 0.75.
            return playerClanPos + (float)((otherClanScore - playerClanScore) / (milesToCenter * 2d));
        }
    }
}
