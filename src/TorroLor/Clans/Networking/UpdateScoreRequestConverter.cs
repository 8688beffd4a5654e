using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class UpdateScoreRequestConverter : DataConverter<UpdateScoreAnswer>
	{
		public UpdateScoreRequestConverter(Block<UpdateScoreAnswer> onConvert)
			: base(onConvert, null, null)
		{
		}

		/// <summary>
		/// Always builds a new answer from the whole reply node.
		/// </summary>
		protected override bool Convert(ref UpdateScoreAnswer instance, JSONNode data)
		{
			instance = new UpdateScoreAnswer(data);
			return true;
		}
	}
}
