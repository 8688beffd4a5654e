/*
 * Builds a TopResponse from the whole response body through TopResponse.Build, passing along the
 * clansInDictionary flag fixed at construction; conversion always reports success.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
    internal class TopResponseConverter : DataConverter<TopResponse>
    {
        /// <summary>
        /// Set once in the constructor, so each converter instance always builds with the same
        /// setting.
        /// </summary>
        private bool clansInDictionary;
		
        internal TopResponseConverter(bool clansInDictionary, Block<TopResponse> onConvert) 
            : base(onConvert, null, null)
        {
            this.clansInDictionary = clansInDictionary;
        }

        protected override bool Convert(ref TopResponse response, JSONNode data)
        {
            response = TopResponse.Build(data, clansInDictionary);
            
            return true;
        }
    }
}
