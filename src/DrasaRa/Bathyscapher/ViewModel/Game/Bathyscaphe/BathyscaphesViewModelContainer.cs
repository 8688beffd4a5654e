/*
 * Container of bathyscaphe view models. Its CreateEntity override turns each JSON node it is
 * handed into a BathyscapheViewModel.
 */
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe
{
  public sealed class BathyscaphesViewModelContainer : EntitiesContainer<BathyscapheViewModel>
  {
    public BathyscaphesViewModelContainer(JSONNode node) : base(node) 
    { 
    }

    protected override BathyscapheViewModel CreateEntity(JSONNode node)
    {
      return new BathyscapheViewModel(node);
    }
  }
}
