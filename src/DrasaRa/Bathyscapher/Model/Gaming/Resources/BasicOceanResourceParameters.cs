/*
 * Holds the tutorial speed factor shared by the ocean resource parameter types. It reads the
 * factor as a float from a JSON node when constructed.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Resources
{
    public abstract class BasicOceanResourceParameters
    {
        public readonly float tutorialSpeedFactor;

        public BasicOceanResourceParameters(JSONNode node)
        {
            tutorialSpeedFactor = node["tutorial_speed_factor"].AsFloat;
        }
    }
}
